/*
 * Builds barcode payload strings from name/value pairs and parses scanned strings back into a
 * clsBarcodeResults object, covering plain 1-D content, QR content and two delimited 2-D message
 * layouts. Each layout is described by enums whose members carry their text in StringValue
 * attributes, read through StringEnum.GetStringValue, so header, separator and identifier text
 * lives in the attributes rather than in the methods. ProcessScan is the parsing entry point. It
 * stores the scan, creates a fresh results object and classifies the scan with IsTwoDimensional,
 * then either fills the results itself or hands off to ProcessVersion2_0 or ProcessVersion2_1.
 * Those two methods read the stored scan and write into the shared results field.
 * GenerateBarcodeContent works the other way, wrapping caller data in the same headers, separators
 * and trailers that the two parsers strip.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;

using VelriZa.Enumeration;

namespace VelriZa.Barcode
{
    /// <summary>
    /// Exposed to COM with ClassInterfaceType.None, so COM clients reach members only through
    /// IBarcodeHandler, and the fixed Guid is the class identity those clients are registered
    /// against; changing it breaks existing registrations. Instances keep the last scan and its
    /// results in fields, so one instance handles one scan at a time.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("F2D591D1-336A-4BB0-850C-67C863D63E89")]
    public sealed class clsBarcodeHandler : IBarcodeHandler
    {
        #region Enums
        /// <summary>
        /// The numeric values are what callers pass as the int barcodeType argument of
        /// GenerateBarcodeContent, so renumbering changes meaning for existing callers; the string
        /// values are what GetBarcodeTypeEnum matches against.
        /// </summary>
        [ComVisible(true)]
        public enum BarcodeTypes
        {
            /// <summary>
            /// NONE's empty string is what GetBarcodeTypeEnum matches when given empty input.
            /// </summary>
            [StringValue("")]
            NONE = 0,
            [StringValue("1-D")]
            ONE_DIMENSION = 1,
            [StringValue("2-D")]
            TWO_DIMENSION = 2,
            [StringValue("QR")]
            QR_CODE = 3
        }

        /// <summary>
        /// Versions also arrive as ints in GenerateBarcodeContent. The V2_1 string value feeds the
        /// version element written into 2.1 content once its dot is removed, so "2.1" becomes "21".
        /// </summary>
        [ComVisible(true)]
        public enum BarcodeVersions
        {
            [StringValue("")]
            NONE = 0,
            [StringValue("1.0")]
            V1_0 = 1,
            [StringValue("1.1")]
            V1_1 = 2,
            [StringValue("2.0")]
            V2_0 = 3,
            [StringValue("2.1")]
            V2_1 = 4,
            /// <summary>
            /// VELRIREL is assigned by ProcessScan to 2-D scans that start with "S" and carry only
            /// a serial number; GenerateBarcodeContent has no case for it and returns an empty
            /// string when given it.
            /// </summary>
            [StringValue("Velrirel/Bratero")]
            VELRIREL = 5
        }

        /// <summary>
        /// Each number matches the digits of its string value, 5 for "05" and 6 for "06". The
        /// parsers compare whole data groups against "05" or "06" to set Results.Format; TWELVE and
        /// UNKNOWN are not assigned anywhere in this class.
        /// </summary>
        [ComVisible(true)]
        public enum BarcodeFormats
        {
            [StringValue("")]
            NONE = 0,
            [StringValue("05")]
            FIVE = 5,
            [StringValue("06")]
            SIX = 6,
            [StringValue("12")]
            TWELVE = 12,
            [StringValue("Unknown")]
            UNKNOWN = 100
        }

        /// <summary>
        /// Prefixes that ProcessVersion2_0 tests each data group against. The string value is the
        /// identifier written in front of the field's data, so a group "Q25" is a QUANTITY of "25".
        /// Declaration order here does not decide matching; the order of the if chain in the parser
        /// does.
        /// </summary>
        public enum DataIdentifiers2_0
        {
            [StringValue("9C")]
            SHIPPING_BOX_IDENTIFIER,

            [StringValue("4D")]
            DATE_CODE_DAY_OF_YEAR_FORMAT,

            [StringValue("9D")]
            DATE_CODE_CUSTOM_FORMAT,

            [StringValue("10D")]
            DATE_CODE_YEAR_WEEK,

            [StringValue("11D")]
            DATE_CODE_YEAR_WEEK_EXTENDED,

            [StringValue("12D")]
            DATE_CODE_YEAR_MONTH_DAY,

            [StringValue("L")]
            LOCATION,

            [StringValue("P")]
            CUSTOMER_PART_NUMBER,

            [StringValue("1P")]
            MANUFACTURER_PART_NUMBER,

            [StringValue("2P")]
            REVISION_LEVEL,

            [StringValue("20P")]
            ITEM_ID_LEVEL_1,

            [StringValue("21P")]
            ITEM_ID_LEVEL_2,

            [StringValue("Q")]
            QUANTITY,

            [StringValue("S")]
            SERIAL_NUMBER,

            [StringValue("1S")]
            SERIAL_NUMBER_LEVEL_2,

            [StringValue("16S")]
            SOFTWARE_VERSION,

            [StringValue("23S")]
            MAC,

            [StringValue("1V")]
            MANUFACTURER,

            [StringValue("W")]
            WORK_ORDER_NUMBER
        }

        /// <summary>
        /// Same identifiers as DataIdentifiers2_0 plus BARCODE_VERSION. Declaration order decides
        /// the order of GetDataIdentifiers output, and the string values are the prefixes
        /// ProcessVersion2_1 tests.
        /// </summary>
        public enum DataIdentifiers2_1
        {
            [StringValue("9C")]
            SHIPPING_BOX_IDENTIFIER,

            [StringValue("4D")]
            DATE_CODE_DAY_OF_YEAR_FORMAT,

            [StringValue("9D")]
            DATE_CODE_CUSTOM_FORMAT,

            [StringValue("10D")]
            DATE_CODE_YEAR_WEEK,

            [StringValue("11D")]
            DATE_CODE_YEAR_WEEK_EXTENDED,

            [StringValue("12D")]
            DATE_CODE_YEAR_MONTH_DAY,

            [StringValue("L")]
            LOCATION,

            [StringValue("P")]
            CUSTOMER_PART_NUMBER,

            [StringValue("1P")]
            MANUFACTURER_PART_NUMBER,

            [StringValue("2P")]
            REVISION_LEVEL,

            [StringValue("20P")]
            ITEM_ID_LEVEL_1,

            [StringValue("21P")]
            ITEM_ID_LEVEL_2,

            [StringValue("Q")]
            QUANTITY,

            [StringValue("S")]
            SERIAL_NUMBER,

            [StringValue("1S")]
            SERIAL_NUMBER_LEVEL_2,

            [StringValue("16S")]
            SOFTWARE_VERSION,

            [StringValue("23S")]
            MAC,

            [StringValue("1V")]
            MANUFACTURER,

            [StringValue("W")]
            WORK_ORDER_NUMBER,

            /// <summary>
            /// "Y" marks the version element that GenerateBarcodeContent writes first in 2.1
            /// content and that ProcessVersion2_1 stores in VersionGroup.
            /// </summary>
            [StringValue("Y")]
            BARCODE_VERSION
        }

        /// <summary>
        /// Framing strings of the 2.0 layout, used in this order: message header, format header,
        /// data elements joined by DATA_ELEMENT_SEPARATOR, format trailer, message trailer.
        /// FORMAT_TRAILER and RECORD_SEPARATOR share one string.
        /// </summary>
        enum MessageFormat2_0
        {
            /// <summary>
            /// The Velrirel header is the standard header with a leading apostrophe, and both share
            /// the same trailer.
            /// </summary>
            [StringValue("[)>▲")]
            MESSAGE_HEADER,

            /// <summary>
            /// Accepted by IsTwoDimensional and ProcessScan as an alternative start and stripped by
            /// its own length in ProcessVersion2_0; GenerateBarcodeContent never writes it.
            /// </summary>
            [StringValue("'[)>▲")]
            MESSAGE_HEADER_VELRIREL,

            [StringValue("♦")]
            MESSAGE_TRAILER,

            /// <summary>
            /// Ends with the DATA_ELEMENT_SEPARATOR string, so once the message header is stripped,
            /// splitting puts the format code "05" first, which ProcessVersion2_0 reads as
            /// BarcodeFormats.FIVE.
            /// </summary>
            [StringValue("05↔")]
            FORMAT_HEADER,

            [StringValue("▲")]
            FORMAT_TRAILER,

            /// <summary>
            /// No method in this class reads RECORD_SEPARATOR.
            /// </summary>
            [StringValue("▲")]
            RECORD_SEPARATOR,

            [StringValue("↔")]
            DATA_ELEMENT_SEPARATOR
        }

        /// <summary>
        /// Framing strings of the 2.1 layout, used in the same order as MessageFormat2_0 but with
        /// no alternative header.
        /// </summary>
        enum MessageFormat2_1
        {
            /// <summary>
            /// Five characters long; ProcessVersion2_1 strips exactly this length from the start of
            /// the scan.
            /// </summary>
            [StringValue("[)>~~")]
            MESSAGE_HEADER,

            [StringValue("~D")]
            MESSAGE_TRAILER,

            /// <summary>
            /// Like the 2.0 format header, it ends with the data element separator "~]", so the
            /// first group after splitting is "06", matched to BarcodeFormats.SIX.
            /// </summary>
            [StringValue("06~]")]
            FORMAT_HEADER,

            [StringValue("~~")]
            FORMAT_TRAILER,

            [StringValue("~~")]
            RECORD_SEPARATOR,

            [StringValue("~]")]
            DATA_ELEMENT_SEPARATOR
        }
        #endregion

        #region Fields
        /// <summary>
        /// Results of the most recent ProcessScan call. A new object replaces it at the start of
        /// each call, and it is set to null if that call throws. ProcessVersion2_0 and
        /// ProcessVersion2_1 write into it, so it must exist before they run.
        /// </summary>
        private clsBarcodeResults _clsBarcodeResults;
        /// <summary>
        /// The raw scan last given to ProcessScan, kept even when parsing fails; the private
        /// parsers read their input from here rather than from a parameter.
        /// </summary>
        private string _strOriginalScan = string.Empty;
        #endregion

        #region Constructors
        /// <summary>
        /// Public and parameterless, so COM clients can create the class; no state is set up until
        /// ProcessScan runs.
        /// </summary>
        public clsBarcodeHandler()
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns the text to encode for the given type and version, both passed as ints and cast
        /// to the enums. The data argument must hold at least one entry or an exception is thrown.
        /// A type and version pair with no case, such as ONE_DIMENSION with V2_0, falls through and
        /// returns an empty string rather than throwing.
        /// </summary>
        public string GenerateBarcodeContent(int barcodeType, int barcodeVersion, NameValueCollection data)
        {
            string strBarcodeContent = string.Empty;

            try
            {
                // A null collection and an empty collection both reach the else branch and throw
                // the same exception.
                if (data != null && data.Count > 0)
                {
                    switch ((BarcodeTypes)barcodeType)
                    {
                        case BarcodeTypes.ONE_DIMENSION:

                            // 1-D content uses only the first value of data; any further entries
                            // are ignored.
                            switch ((BarcodeVersions)barcodeVersion)
                            {
                                case BarcodeVersions.V1_0:

                                    // V1_0 content is the bare value, so "ABC123" yields "ABC123",
                                    // which ProcessScan reads back as V1_0 as long as it starts
                                    // with neither "P" nor "S".
                                    strBarcodeContent = data.Get(0);
                                    break;

                                case BarcodeVersions.V1_1:

                                    // V1_1 prefixes "P", so "ABC123" becomes "PABC123";
                                    // ProcessScan strips that first character back off into
                                    // ManufacturerPartNumber and PartNumber.
                                    strBarcodeContent = "P" + data.Get(0);
                                    break;
                            }

                            break;

                        case BarcodeTypes.TWO_DIMENSION:

                            switch ((BarcodeVersions)barcodeVersion)
                            {
                                // Worked example: data with keys "S" and "Q" and values "123" and
                                // "5" produces MESSAGE_HEADER, FORMAT_HEADER, "S123",
                                // DATA_ELEMENT_SEPARATOR, "Q5", FORMAT_TRAILER and MESSAGE_TRAILER
                                // concatenated in that order, which ProcessVersion2_0 splits back
                                // into "05", "S123" and "Q5".
                                case BarcodeVersions.V2_0:

                                    #region BarcodeVersions.V2_0

                                    // Only the standard header is written here, never the VELRIREL
                                    // variant, and the format header carries the "05" format code.
                                    strBarcodeContent = StringEnum.GetStringValue(MessageFormat2_0.MESSAGE_HEADER);
                                    strBarcodeContent += StringEnum.GetStringValue(MessageFormat2_0.FORMAT_HEADER);
                                    // 4.02 - Request #0871
                                    // Don't insert message identifier ("Q", "P", "S", etc.)
                                    // in 2.0 barcode content. They are invariantly the same.
                                    // Instead insert keys which are the message identifiers.
                                    for (int index = 0; index < data.Count; index++)
                                    {
                                        // Each key is written as the data identifier directly in
                                        // front of its value, so the parser recognises a field
                                        // only when its key is one of the identifier strings, such
                                        // as "S" or "1P". With NameValueCollection, several values
                                        // added under one key come back from Get(index) as one
                                        // comma-joined string, so a repeated key yields a single
                                        // element.
                                        strBarcodeContent += data.GetKey(index) + data.Get(index);
                                        // A separator goes only between elements, so n entries
                                        // produce n minus 1 separators and none comes before the
                                        // format trailer.
                                        if ((index + 1) < data.Count)
                                        {
                                            strBarcodeContent += StringEnum.GetStringValue(MessageFormat2_0.DATA_ELEMENT_SEPARATOR);
                                        }
                                    }
                                    // Trailers are appended after the data; ProcessVersion2_0
                                    // strips them from the end in reverse, message trailer first.
                                    strBarcodeContent += StringEnum.GetStringValue(MessageFormat2_0.FORMAT_TRAILER);
                                    strBarcodeContent += StringEnum.GetStringValue(MessageFormat2_0.MESSAGE_TRAILER);

                                    #endregion

                                    break;

                                case BarcodeVersions.V2_1:

                                    #region BarcodeVersions.V2_1

                                    // Worked example: one entry with key "S" and value "123" gives
                                    // "[)>~~" + "06~]" + "Y21~]" + "S123" + "~~" + "~D", that is
                                    // "[)>~~06~]Y21~]S123~~~D".
                                    strBarcodeContent = StringEnum.GetStringValue(MessageFormat2_1.MESSAGE_HEADER);
                                    strBarcodeContent += StringEnum.GetStringValue(MessageFormat2_1.FORMAT_HEADER);
                                    // The version element and its own separator are always written
                                    // before any caller data. Its value is the version's string
                                    // value with the dot removed, "2.1" becoming "21", and
                                    // ProcessVersion2_1 reads it back into VersionGroup.
                                    strBarcodeContent += StringEnum.GetStringValue(DataIdentifiers2_1.BARCODE_VERSION) + StringEnum.GetStringValue((BarcodeVersions)barcodeVersion).Replace(".", "") + StringEnum.GetStringValue(MessageFormat2_1.DATA_ELEMENT_SEPARATOR);
                                    // 4.02 - Request #0871
                                    // Don't insert message identifier ("Q", "P", "S", etc.)
                                    // in 2.1 barcode content. They are invariantly the same.
                                    // Instead insert keys which are the message identifiers.
                                    for (int index = 0; index < data.Count; index++)
                                    {
                                        // Same key-then-value rule as the 2.0 branch. Keys are not
                                        // checked against DataIdentifiers2_1, so a key that starts
                                        // with no known identifier is written as given and ends up
                                        // in UnknownDataItems when parsed.
                                        strBarcodeContent += data.GetKey(index) + data.Get(index);
                                        if ((index + 1) < data.Count)
                                        {
                                            strBarcodeContent += StringEnum.GetStringValue(MessageFormat2_1.DATA_ELEMENT_SEPARATOR);
                                        }
                                    }
                                    // The closing trailers let ProcessScan identify the message by
                                    // both its start and its end.
                                    strBarcodeContent += StringEnum.GetStringValue(MessageFormat2_1.FORMAT_TRAILER);
                                    strBarcodeContent += StringEnum.GetStringValue(MessageFormat2_1.MESSAGE_TRAILER);

                                    #endregion

                                    break;
                            }

                            break;

                        // QR content, like 1.0 content, is the first value alone; the version
                        // argument is ignored for this type.
                        case BarcodeTypes.QR_CODE:

                            strBarcodeContent = data.Get(0);
                            break;
                    }
                }
                else
                {
                    // Raised for null or empty data before any type or version is examined.
                    throw new Exception("No arguments were specified.");
                }
            }
            catch
            {
                // Rethrows unchanged with the original stack trace; the method has no local
                // recovery.
                throw;
            }

            return strBarcodeContent;
        }

        /// <summary>
        /// Returns one entry per DataIdentifiers2_1 member, keyed by member name with the
        /// identifier as value, for example "QUANTITY" mapped to "Q". The values are the strings
        /// GenerateBarcodeContent expects as keys in its data argument.
        /// </summary>
        public NameValueCollection GetDataIdentifiers()
        {
            NameValueCollection collection = null;

            try
            {
                collection = new NameValueCollection();
                // Enum.GetValues returns members sorted by underlying value, which here follows
                // declaration order, so the list starts with SHIPPING_BOX_IDENTIFIER and ends with
                // BARCODE_VERSION.
                foreach (DataIdentifiers2_1 dataIdentifier in Enum.GetValues(typeof(DataIdentifiers2_1)))
                {
                    collection.Add(dataIdentifier.ToString(), StringEnum.GetStringValue(dataIdentifier));
                }
            }
            catch
            {
                throw;
            }

            return collection;
        }

        /// <summary>
        /// Returns the attribute text for BarcodeFormats, BarcodeTypes and BarcodeVersions, for
        /// example "QR" for BarcodeTypes.QR_CODE. Any other enum, including both data identifier
        /// enums, gets its member name instead.
        /// </summary>
        public string GetEnumStringValue(Enum enumeration)
        {
            string value = string.Empty;

            try
            {
                // The is checks test the boxed value's exact enum type, so a member of another
                // enum with the same number does not match here.
                if (enumeration is BarcodeFormats)
                {
                    value = StringEnum.GetStringValue((BarcodeFormats)enumeration);
                }
                else if (enumeration is BarcodeTypes)
                {
                    value = StringEnum.GetStringValue((BarcodeTypes)enumeration);
                }
                else if (enumeration is BarcodeVersions)
                {
                    value = StringEnum.GetStringValue((BarcodeVersions)enumeration);
                }
                else
                {
                    // For other enums the name is returned, so DataIdentifiers2_1.QUANTITY gives
                    // "QUANTITY", not "Q".
                    value = enumeration.ToString();
                }
            }
            catch
            {
                // If the attribute lookup throws, the member name is returned in its place.
                value = enumeration.ToString();
            }

            return value;
        }

        /// <summary>
        /// Classifies a scan as 2-D when it is framed as 2.0 content (either header plus the 2.0
        /// trailer), framed as 2.1 content, or begins with "S". ProcessScan treats everything else
        /// as 1-D. A null scan throws from the first StartsWith call.
        /// </summary>
        public bool IsTwoDimensional(string scan)
        {
            bool isTwoDimensional = false;

            try
            {
                // Both the start and the end are required, so a 2.0 scan cut short before its
                // trailer does not count as framed 2.0 content.
                if ((scan.StartsWith(StringEnum.GetStringValue(MessageFormat2_0.MESSAGE_HEADER)) || scan.StartsWith(StringEnum.GetStringValue(MessageFormat2_0.MESSAGE_HEADER_VELRIREL))) && scan.EndsWith(StringEnum.GetStringValue(MessageFormat2_0.MESSAGE_TRAILER)))
                {
                    isTwoDimensional = true;
                }
                else if (scan.StartsWith(StringEnum.GetStringValue(MessageFormat2_1.MESSAGE_HEADER)) && scan.EndsWith(StringEnum.GetStringValue(MessageFormat2_1.MESSAGE_TRAILER)))
                {
                    // 2.1 framing means "[)>~~" at the start and "~D" at the end.
                    isTwoDimensional = true;
                }
                else if (scan.StartsWith("S"))
                {
                    // A leading "S" alone makes a scan 2-D, so "S12345" is classified here before
                    // ProcessScan's 1-D tests see it.
                    isTwoDimensional = true;
                }
            }
            catch
            {
                throw;
            }

            return isTwoDimensional;
        }

        /// <summary>
        /// Parses one scan and returns the filled results, which also stay available through
        /// Results. Classification comes from IsTwoDimensional, and the same framing tests are
        /// repeated here to choose the parser. On any failure Results becomes null and the
        /// exception propagates.
        /// </summary>
        public clsBarcodeResults ProcessScan(string scan)
        {
            try
            {
                // Stored before parsing because ProcessVersion2_0 and ProcessVersion2_1 read their
                // input from this field.
                this._strOriginalScan = scan;
                // A new results object for each scan, so nothing from an earlier scan carries
                // over.
                this._clsBarcodeResults = new clsBarcodeResults();

                if (this.IsTwoDimensional(this._strOriginalScan))
                {
                    this._clsBarcodeResults.Type = BarcodeTypes.TWO_DIMENSION;

                    // Same test as the first branch of IsTwoDimensional, so the parser chosen
                    // matches the reason the scan was classified as 2-D.
                    if ((scan.StartsWith(StringEnum.GetStringValue(MessageFormat2_0.MESSAGE_HEADER)) || scan.StartsWith(StringEnum.GetStringValue(MessageFormat2_0.MESSAGE_HEADER_VELRIREL))) && scan.EndsWith(StringEnum.GetStringValue(MessageFormat2_0.MESSAGE_TRAILER)))
                    {
                        this.ProcessVersion2_0();
                    }
                    else if (scan.StartsWith(StringEnum.GetStringValue(MessageFormat2_1.MESSAGE_HEADER)) && scan.EndsWith(StringEnum.GetStringValue(MessageFormat2_1.MESSAGE_TRAILER)))
                    {
                        this.ProcessVersion2_1();
                    }
                    else if (this._strOriginalScan.StartsWith("S"))
                    // Serial Number Only
                    // Sprint 8 - #0709
                    // Extract Serial Number Only from 2-D barcode that begins with "S".
                    {
                        // A scan such as "S98765" is recorded with version VELRIREL and only
                        // SerialNumber filled: DataID "S" and Data "98765".
                        this._clsBarcodeResults.Version = BarcodeVersions.VELRIREL;
                        this._clsBarcodeResults.SerialNumber = new clsBarcodeGroup();
                        // The first character is the identifier and the rest is the serial number;
                        // a scan of just "S" gives Data as an empty string.
                        this._clsBarcodeResults.SerialNumber.DataID = this._strOriginalScan.Substring(0, 1);
                        this._clsBarcodeResults.SerialNumber.Data = this._strOriginalScan.Substring(1);
                    }
                    else
                    {
                        throw new Exception("Unknown 2-D barcode version.");
                    }
                }
                else
                {
                    // Reached by any scan not classified as 2-D, including an empty string, which
                    // falls to the V1_0 branch with empty data.
                    this._clsBarcodeResults.Type = BarcodeTypes.ONE_DIMENSION;

                    // Part Number Only
                    if (this._strOriginalScan.StartsWith("P"))
                    {
                        // "PABC123" is read as V1_1 with ManufacturerPartNumber DataID "P" and
                        // Data "ABC123", and PartNumber also "ABC123", matching what
                        // GenerateBarcodeContent writes for V1_1.
                        this._clsBarcodeResults.Version = BarcodeVersions.V1_1;
                        this._clsBarcodeResults.ManufacturerPartNumber = new clsBarcodeGroup();
                        this._clsBarcodeResults.ManufacturerPartNumber.DataID = "P";
                        this._clsBarcodeResults.ManufacturerPartNumber.Data = this._strOriginalScan.Substring(1);
                        this._clsBarcodeResults.PartNumber = this._strOriginalScan.Substring(1);
                    }
                    // Serial Number Only
                    else if (this._strOriginalScan.StartsWith("S"))
                    {
                        this._clsBarcodeResults.Version = BarcodeVersions.V1_1;
                        this._clsBarcodeResults.SerialNumber = new clsBarcodeGroup();
                        this._clsBarcodeResults.SerialNumber.DataID = "S";
                        this._clsBarcodeResults.SerialNumber.Data = this._strOriginalScan.Substring(1);
                        // Sprint 8 - #0707
                        // Set PartNumber property so it won't be null.
                        this._clsBarcodeResults.PartNumber = this._strOriginalScan.Substring(1);
                    }
                    else
                    {
                        // Any other scan is a bare V1_0 part number: the whole scan becomes both
                        // the ManufacturerPartNumber data and PartNumber, with an empty DataID.
                        this._clsBarcodeResults.Version = BarcodeVersions.V1_0;
                        this._clsBarcodeResults.ManufacturerPartNumber = new clsBarcodeGroup();
                        this._clsBarcodeResults.ManufacturerPartNumber.DataID = "";
                        this._clsBarcodeResults.ManufacturerPartNumber.Data = this._strOriginalScan;
                        this._clsBarcodeResults.PartNumber = this._strOriginalScan;
                    }
                }

            }
            catch
            {
                // Clears Results so callers reading it after a failed scan see null rather than a
                // partly filled object; OriginalScan still holds the failed scan.
                this._clsBarcodeResults = null;
                throw;
            }

            // The same object that Results returns, so changes a caller makes to it are visible
            // through that property.
            return this._clsBarcodeResults;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Results of the last ProcessScan call; null before the first call and after a failed one.
        /// </summary>
        public clsBarcodeResults Results
        {
            get
            {
                return this._clsBarcodeResults;
            }
        }

        /// <summary>
        /// The scan most recently passed to ProcessScan, or an empty string before any call.
        /// </summary>
        public string OriginalScan
        {
            get
            {
                return this._strOriginalScan;
            }
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Maps text such as "2-D" to its BarcodeTypes member by comparing against each member's
        /// string value and returning the first match. Text that matches no member returns NONE,
        /// and so does an empty string, since NONE's string value is empty. Failures during the
        /// lookup also return NONE instead of throwing.
        /// </summary>
        public static BarcodeTypes GetBarcodeTypeEnum(string value)
        {
            BarcodeTypes barcodeType = BarcodeTypes.NONE;

            try
            {
                // Members are visited in value order, so if two ever shared a string value the
                // lower-numbered one would win.
                foreach (BarcodeTypes barcodeTypeEnum in Enum.GetValues(typeof(BarcodeTypes)))
                {
                    if (StringEnum.GetStringValue(barcodeTypeEnum) == value)
                    {
                        barcodeType = barcodeTypeEnum;
                        break;
                    }
                }
            }
            catch
            {
                barcodeType = BarcodeTypes.NONE;
            }

            return barcodeType;
        }

        /// <summary>
        /// Same lookup as GetBarcodeTypeEnum. "1.1" gives V1_1, and "Velrirel/Bratero" gives
        /// VELRIREL.
        /// </summary>
        public static BarcodeVersions GetBarcodeVersionEnum(string value)
        {
            // Starts at NONE so that any miss, such as "3.0", returns NONE.
            BarcodeVersions barcodeVersion = BarcodeVersions.NONE;

            try
            {
                // The == comparison is ordinal and case-sensitive, so " 1.1" with a leading space
                // matches nothing and yields NONE.
                foreach (BarcodeVersions barcodeVersionEnum in Enum.GetValues(typeof(BarcodeVersions)))
                {
                    if (StringEnum.GetStringValue(barcodeVersionEnum) == value)
                    {
                        barcodeVersion = barcodeVersionEnum;
                        break;
                    }
                }
            }
            catch
            {
                barcodeVersion = BarcodeVersions.NONE;
            }

            return barcodeVersion;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Parses a framed 2.0 scan from _strOriginalScan into _clsBarcodeResults, which
        /// ProcessScan must create first. It strips the header, then the message and format
        /// trailers, splits on the data element separator and matches each group by its leading
        /// identifier. The first matching test in the chain wins, and a group that matches none is
        /// kept in UnknownDataItems.
        /// </summary>
        private void ProcessVersion2_0()
        {
            // ProcessScan calls this only after checking that the scan starts with one of the two
            // 2.0 headers and ends with the 2.0 message trailer.
            string barcode = this._strOriginalScan;
            string[] dataGroups = null;

            try
            {
                this._clsBarcodeResults.Version = BarcodeVersions.V2_0;

                if (barcode.StartsWith(StringEnum.GetStringValue(MessageFormat2_0.MESSAGE_HEADER)))
                {
                    // Strips the header. The Velrirel header begins with an apostrophe, so it fails
                    // this StartsWith test and falls through to the else branch.
                    barcode = barcode.Substring(StringEnum.GetStringValue(MessageFormat2_0.MESSAGE_HEADER).Length, barcode.Length - StringEnum.GetStringValue(MessageFormat2_0.MESSAGE_HEADER).Length);
                }
                else
                {
                    // Reached only by scans starting with the MESSAGE_HEADER_VELRIREL string,
                    // since the caller has already required one of the two headers.
                    barcode = barcode.Substring(StringEnum.GetStringValue(MessageFormat2_0.MESSAGE_HEADER_VELRIREL).Length, barcode.Length - StringEnum.GetStringValue(MessageFormat2_0.MESSAGE_HEADER_VELRIREL).Length);
                }

                // The message trailer is removed first because it is the last text in the scan,
                // then the format trailer that precedes it.
                barcode = barcode.Substring(0, barcode.Length - StringEnum.GetStringValue(MessageFormat2_0.MESSAGE_TRAILER).Length);
                // At this point the earlier generated example is reduced to the format header
                // followed by "S123", the separator and "Q5".
                barcode = barcode.Substring(0, barcode.Length - StringEnum.GetStringValue(MessageFormat2_0.FORMAT_TRAILER).Length);
                // RemoveEmptyEntries drops empty pieces, so two adjacent separators do not produce
                // an empty data group. The first group is the "05" carried by the format header.
                dataGroups = barcode.Split(new string[] { StringEnum.GetStringValue(MessageFormat2_0.DATA_ELEMENT_SEPARATOR) }, StringSplitOptions.RemoveEmptyEntries);

                // An empty array leaves the results with only Type and Version set.
                if (dataGroups.Length > 0)
                {
                    // Groups are handled in scan order, so if an identifier appears twice the
                    // later group's value replaces the earlier one.
                    foreach (string dataGroup in dataGroups)
                    {
                        // The format code is matched by equality before any prefix test, so "05"
                        // is never taken for a data element.
                        if (dataGroup == StringEnum.GetStringValue(BarcodeFormats.FIVE))
                        {
                            this._clsBarcodeResults.Format = BarcodeFormats.FIVE;
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_0.SHIPPING_BOX_IDENTIFIER)))
                        {
                            // Each branch stores the identifier in DataID and the text after it in
                            // Data, so "9CBOX7" gives Data "BOX7".
                            this._clsBarcodeResults.ShippingBoxID = new clsBarcodeGroup();
                            this._clsBarcodeResults.ShippingBoxID.DataID = StringEnum.GetStringValue(DataIdentifiers2_0.SHIPPING_BOX_IDENTIFIER);
                            this._clsBarcodeResults.ShippingBoxID.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_0.SHIPPING_BOX_IDENTIFIER).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_0.SHIPPING_BOX_IDENTIFIER).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_0.DATE_CODE_DAY_OF_YEAR_FORMAT)))
                        {
                            // All five date code forms write the same DateCode property, so a
                            // later date group in one scan replaces an earlier one; DataID records
                            // which form was used.
                            this._clsBarcodeResults.DateCode = new clsBarcodeGroup();
                            this._clsBarcodeResults.DateCode.DataID = StringEnum.GetStringValue(DataIdentifiers2_0.DATE_CODE_DAY_OF_YEAR_FORMAT);
                            this._clsBarcodeResults.DateCode.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_0.DATE_CODE_DAY_OF_YEAR_FORMAT).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_0.DATE_CODE_DAY_OF_YEAR_FORMAT).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_0.DATE_CODE_CUSTOM_FORMAT)))
                        {
                            this._clsBarcodeResults.DateCode = new clsBarcodeGroup();
                            this._clsBarcodeResults.DateCode.DataID = StringEnum.GetStringValue(DataIdentifiers2_0.DATE_CODE_CUSTOM_FORMAT);
                            this._clsBarcodeResults.DateCode.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_0.DATE_CODE_CUSTOM_FORMAT).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_0.DATE_CODE_CUSTOM_FORMAT).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_0.DATE_CODE_YEAR_WEEK)))
                        {
                            this._clsBarcodeResults.DateCode = new clsBarcodeGroup();
                            this._clsBarcodeResults.DateCode.DataID = StringEnum.GetStringValue(DataIdentifiers2_0.DATE_CODE_YEAR_WEEK);
                            this._clsBarcodeResults.DateCode.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_0.DATE_CODE_YEAR_WEEK).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_0.DATE_CODE_YEAR_WEEK).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_0.DATE_CODE_YEAR_WEEK_EXTENDED)))
                        {
                            this._clsBarcodeResults.DateCode = new clsBarcodeGroup();
                            this._clsBarcodeResults.DateCode.DataID = StringEnum.GetStringValue(DataIdentifiers2_0.DATE_CODE_YEAR_WEEK_EXTENDED);
                            this._clsBarcodeResults.DateCode.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_0.DATE_CODE_YEAR_WEEK_EXTENDED).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_0.DATE_CODE_YEAR_WEEK_EXTENDED).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_0.DATE_CODE_YEAR_MONTH_DAY)))
                        {
                            this._clsBarcodeResults.DateCode = new clsBarcodeGroup();
                            this._clsBarcodeResults.DateCode.DataID = StringEnum.GetStringValue(DataIdentifiers2_0.DATE_CODE_YEAR_MONTH_DAY);
                            this._clsBarcodeResults.DateCode.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_0.DATE_CODE_YEAR_MONTH_DAY).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_0.DATE_CODE_YEAR_MONTH_DAY).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_0.LOCATION)))
                        {
                            this._clsBarcodeResults.Location = new clsBarcodeGroup();
                            this._clsBarcodeResults.Location.DataID = StringEnum.GetStringValue(DataIdentifiers2_0.LOCATION);
                            // Removes one leading character: the length used comes from
                            // CUSTOMER_PART_NUMBER, whose "P" is as long as "L".
                            this._clsBarcodeResults.Location.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_0.CUSTOMER_PART_NUMBER).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_0.CUSTOMER_PART_NUMBER).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_0.CUSTOMER_PART_NUMBER)))
                        {
                            // Tested after LOCATION and before MANUFACTURER_PART_NUMBER; a "1P"
                            // group does not start with "P", so the two never collide.
                            this._clsBarcodeResults.CustomerPartNumber = new clsBarcodeGroup();
                            this._clsBarcodeResults.CustomerPartNumber.DataID = StringEnum.GetStringValue(DataIdentifiers2_0.CUSTOMER_PART_NUMBER);
                            this._clsBarcodeResults.CustomerPartNumber.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_0.CUSTOMER_PART_NUMBER).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_0.CUSTOMER_PART_NUMBER).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_0.MANUFACTURER_PART_NUMBER)))
                        {
                            this._clsBarcodeResults.ManufacturerPartNumber = new clsBarcodeGroup();
                            this._clsBarcodeResults.ManufacturerPartNumber.DataID = StringEnum.GetStringValue(DataIdentifiers2_0.MANUFACTURER_PART_NUMBER);
                            this._clsBarcodeResults.ManufacturerPartNumber.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_0.MANUFACTURER_PART_NUMBER).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_0.MANUFACTURER_PART_NUMBER).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_0.REVISION_LEVEL)))
                        {
                            // "2P" is tested before "20P" and "21P"; a group like "20P7" starts
                            // with "20", not "2P", so it falls through to ITEM_ID_LEVEL_1.
                            this._clsBarcodeResults.RevisionLevel = new clsBarcodeGroup();
                            this._clsBarcodeResults.RevisionLevel.DataID = StringEnum.GetStringValue(DataIdentifiers2_0.REVISION_LEVEL);
                            this._clsBarcodeResults.RevisionLevel.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_0.REVISION_LEVEL).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_0.REVISION_LEVEL).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_0.ITEM_ID_LEVEL_1)))
                        {
                            this._clsBarcodeResults.ItemIDLevel1 = new clsBarcodeGroup();
                            this._clsBarcodeResults.ItemIDLevel1.DataID = StringEnum.GetStringValue(DataIdentifiers2_0.ITEM_ID_LEVEL_1);
                            this._clsBarcodeResults.ItemIDLevel1.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_0.ITEM_ID_LEVEL_1).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_0.ITEM_ID_LEVEL_1).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_0.ITEM_ID_LEVEL_2)))
                        {
                            this._clsBarcodeResults.ItemIDLevel2 = new clsBarcodeGroup();
                            this._clsBarcodeResults.ItemIDLevel2.DataID = StringEnum.GetStringValue(DataIdentifiers2_0.ITEM_ID_LEVEL_2);
                            this._clsBarcodeResults.ItemIDLevel2.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_0.ITEM_ID_LEVEL_2).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_0.ITEM_ID_LEVEL_2).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_0.QUANTITY)))
                        {
                            // "Q25" gives Quantity Data "25"; the value is kept as text and not
                            // checked as a number.
                            this._clsBarcodeResults.Quantity = new clsBarcodeGroup();
                            this._clsBarcodeResults.Quantity.DataID = StringEnum.GetStringValue(DataIdentifiers2_0.QUANTITY);
                            this._clsBarcodeResults.Quantity.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_0.QUANTITY).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_0.QUANTITY).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_0.SERIAL_NUMBER)))
                        {
                            // Any group starting with "S" lands here; "1S" and "16S" groups start
                            // with "1" and reach their own branches below.
                            this._clsBarcodeResults.SerialNumber = new clsBarcodeGroup();
                            this._clsBarcodeResults.SerialNumber.DataID = StringEnum.GetStringValue(DataIdentifiers2_0.SERIAL_NUMBER);
                            this._clsBarcodeResults.SerialNumber.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_0.SERIAL_NUMBER).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_0.SERIAL_NUMBER).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_0.SERIAL_NUMBER_LEVEL_2)))
                        {
                            this._clsBarcodeResults.SerialNumberLevel2 = new clsBarcodeGroup();
                            this._clsBarcodeResults.SerialNumberLevel2.DataID = StringEnum.GetStringValue(DataIdentifiers2_0.SERIAL_NUMBER_LEVEL_2);
                            this._clsBarcodeResults.SerialNumberLevel2.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_0.SERIAL_NUMBER_LEVEL_2).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_0.SERIAL_NUMBER_LEVEL_2).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_0.SOFTWARE_VERSION)))
                        {
                            this._clsBarcodeResults.SoftwareVersion = new clsBarcodeGroup();
                            this._clsBarcodeResults.SoftwareVersion.DataID = StringEnum.GetStringValue(DataIdentifiers2_0.SOFTWARE_VERSION);
                            this._clsBarcodeResults.SoftwareVersion.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_0.SOFTWARE_VERSION).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_0.SOFTWARE_VERSION).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_0.MAC)))
                        {
                            // "23S" groups reach this branch because none of the earlier
                            // identifiers is a prefix of them.
                            this._clsBarcodeResults.MAC = new clsBarcodeGroup();
                            this._clsBarcodeResults.MAC.DataID = StringEnum.GetStringValue(DataIdentifiers2_0.MAC);
                            this._clsBarcodeResults.MAC.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_0.MAC).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_0.MAC).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_0.MANUFACTURER)))
                        {
                            this._clsBarcodeResults.Manufacturer = new clsBarcodeGroup();
                            this._clsBarcodeResults.Manufacturer.DataID = StringEnum.GetStringValue(DataIdentifiers2_0.MANUFACTURER);
                            this._clsBarcodeResults.Manufacturer.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_0.MANUFACTURER).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_0.MANUFACTURER).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_0.WORK_ORDER_NUMBER)))
                        {
                            this._clsBarcodeResults.WorkOrderNumber = new clsBarcodeGroup();
                            this._clsBarcodeResults.WorkOrderNumber.DataID = StringEnum.GetStringValue(DataIdentifiers2_0.WORK_ORDER_NUMBER);
                            this._clsBarcodeResults.WorkOrderNumber.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_0.WORK_ORDER_NUMBER).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_0.WORK_ORDER_NUMBER).Length);
                        }
                        else
                        {
                            // Unrecognised groups are kept whole, identifier included, in scan
                            // order.
                            this._clsBarcodeResults.UnknownDataItems.Add(dataGroup);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps any failure, such as a Substring call on a scan too short for its header
                // and trailers, in an exception named after this method; ProcessScan then clears
                // Results and rethrows this wrapper.
                throw new Exception("clsBarcodeHandler: ProcessVersion2_0", ex);
            }
        }

        /// <summary>
        /// Same steps as ProcessVersion2_0 for the 2.1 layout: one header, "~D" and "~~" trailers,
        /// "~]" separators, format code "06", and an extra "Y" element stored in VersionGroup.
        /// </summary>
        private void ProcessVersion2_1()
        {
            // ProcessScan calls this only after checking that the scan starts with "[)>~~" and
            // ends with "~D".
            string barcode = this._strOriginalScan;
            string[] dataGroups = null;

            try
            {
                this._clsBarcodeResults.Version = BarcodeVersions.V2_1;
                // With the earlier example "[)>~~06~]Y21~]S123~~~D", removing the five-character
                // header leaves "06~]Y21~]S123~~~D".
                barcode = barcode.Substring(StringEnum.GetStringValue(MessageFormat2_1.MESSAGE_HEADER).Length, barcode.Length - StringEnum.GetStringValue(MessageFormat2_1.MESSAGE_HEADER).Length);
                // Removing "~D" leaves "06~]Y21~]S123~~".
                barcode = barcode.Substring(0, barcode.Length - StringEnum.GetStringValue(MessageFormat2_1.MESSAGE_TRAILER).Length);
                // Removing "~~" leaves "06~]Y21~]S123".
                barcode = barcode.Substring(0, barcode.Length - StringEnum.GetStringValue(MessageFormat2_1.FORMAT_TRAILER).Length);
                // Splitting on "~]" gives "06", "Y21" and "S123", handled below as format SIX,
                // version group "21" and serial number "123".
                dataGroups = barcode.Split(new string[] { StringEnum.GetStringValue(MessageFormat2_1.DATA_ELEMENT_SEPARATOR) }, StringSplitOptions.RemoveEmptyEntries);

                if (dataGroups.Length > 0)
                {
                    // As in the 2.0 parser, a repeated identifier keeps the value of its last
                    // group.
                    foreach (string dataGroup in dataGroups)
                    {
                        // Only "06" sets the format here; a "05" group in a 2.1 scan matches no
                        // branch and goes to UnknownDataItems.
                        if (dataGroup == StringEnum.GetStringValue(BarcodeFormats.SIX))
                        {
                            this._clsBarcodeResults.Format = BarcodeFormats.SIX;
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_1.SHIPPING_BOX_IDENTIFIER)))
                        {
                            this._clsBarcodeResults.ShippingBoxID = new clsBarcodeGroup();
                            this._clsBarcodeResults.ShippingBoxID.DataID = StringEnum.GetStringValue(DataIdentifiers2_1.SHIPPING_BOX_IDENTIFIER);
                            this._clsBarcodeResults.ShippingBoxID.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_1.SHIPPING_BOX_IDENTIFIER).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_1.SHIPPING_BOX_IDENTIFIER).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_1.DATE_CODE_DAY_OF_YEAR_FORMAT)))
                        {
                            this._clsBarcodeResults.DateCode = new clsBarcodeGroup();
                            this._clsBarcodeResults.DateCode.DataID = StringEnum.GetStringValue(DataIdentifiers2_1.DATE_CODE_DAY_OF_YEAR_FORMAT);
                            this._clsBarcodeResults.DateCode.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_1.DATE_CODE_DAY_OF_YEAR_FORMAT).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_1.DATE_CODE_DAY_OF_YEAR_FORMAT).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_1.DATE_CODE_CUSTOM_FORMAT)))
                        {
                            this._clsBarcodeResults.DateCode = new clsBarcodeGroup();
                            this._clsBarcodeResults.DateCode.DataID = StringEnum.GetStringValue(DataIdentifiers2_1.DATE_CODE_CUSTOM_FORMAT);
                            this._clsBarcodeResults.DateCode.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_1.DATE_CODE_CUSTOM_FORMAT).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_1.DATE_CODE_CUSTOM_FORMAT).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_1.DATE_CODE_YEAR_WEEK)))
                        {
                            this._clsBarcodeResults.DateCode = new clsBarcodeGroup();
                            this._clsBarcodeResults.DateCode.DataID = StringEnum.GetStringValue(DataIdentifiers2_1.DATE_CODE_YEAR_WEEK);
                            this._clsBarcodeResults.DateCode.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_1.DATE_CODE_YEAR_WEEK).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_1.DATE_CODE_YEAR_WEEK).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_1.DATE_CODE_YEAR_WEEK_EXTENDED)))
                        {
                            this._clsBarcodeResults.DateCode = new clsBarcodeGroup();
                            this._clsBarcodeResults.DateCode.DataID = StringEnum.GetStringValue(DataIdentifiers2_1.DATE_CODE_YEAR_WEEK_EXTENDED);
                            this._clsBarcodeResults.DateCode.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_1.DATE_CODE_YEAR_WEEK_EXTENDED).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_1.DATE_CODE_YEAR_WEEK_EXTENDED).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_1.DATE_CODE_YEAR_MONTH_DAY)))
                        {
                            this._clsBarcodeResults.DateCode = new clsBarcodeGroup();
                            this._clsBarcodeResults.DateCode.DataID = StringEnum.GetStringValue(DataIdentifiers2_1.DATE_CODE_YEAR_MONTH_DAY);
                            this._clsBarcodeResults.DateCode.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_1.DATE_CODE_YEAR_MONTH_DAY).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_1.DATE_CODE_YEAR_MONTH_DAY).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_0.LOCATION)))
                        {
                            this._clsBarcodeResults.Location = new clsBarcodeGroup();
                            this._clsBarcodeResults.Location.DataID = StringEnum.GetStringValue(DataIdentifiers2_0.LOCATION);
                            // Uses the DataIdentifiers2_0 members, whose "L" and "P" strings equal
                            // those in DataIdentifiers2_1; one leading character is cut.
                            this._clsBarcodeResults.Location.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_0.CUSTOMER_PART_NUMBER).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_0.CUSTOMER_PART_NUMBER).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_1.CUSTOMER_PART_NUMBER)))
                        {
                            this._clsBarcodeResults.CustomerPartNumber = new clsBarcodeGroup();
                            this._clsBarcodeResults.CustomerPartNumber.DataID = StringEnum.GetStringValue(DataIdentifiers2_1.CUSTOMER_PART_NUMBER);
                            this._clsBarcodeResults.CustomerPartNumber.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_1.CUSTOMER_PART_NUMBER).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_1.CUSTOMER_PART_NUMBER).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_1.MANUFACTURER_PART_NUMBER)))
                        {
                            this._clsBarcodeResults.ManufacturerPartNumber = new clsBarcodeGroup();
                            this._clsBarcodeResults.ManufacturerPartNumber.DataID = StringEnum.GetStringValue(DataIdentifiers2_1.MANUFACTURER_PART_NUMBER);
                            this._clsBarcodeResults.ManufacturerPartNumber.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_1.MANUFACTURER_PART_NUMBER).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_1.MANUFACTURER_PART_NUMBER).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_1.REVISION_LEVEL)))
                        {
                            this._clsBarcodeResults.RevisionLevel = new clsBarcodeGroup();
                            this._clsBarcodeResults.RevisionLevel.DataID = StringEnum.GetStringValue(DataIdentifiers2_1.REVISION_LEVEL);
                            this._clsBarcodeResults.RevisionLevel.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_1.REVISION_LEVEL).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_1.REVISION_LEVEL).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_1.ITEM_ID_LEVEL_1)))
                        {
                            this._clsBarcodeResults.ItemIDLevel1 = new clsBarcodeGroup();
                            this._clsBarcodeResults.ItemIDLevel1.DataID = StringEnum.GetStringValue(DataIdentifiers2_1.ITEM_ID_LEVEL_1);
                            this._clsBarcodeResults.ItemIDLevel1.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_1.ITEM_ID_LEVEL_1).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_1.ITEM_ID_LEVEL_1).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_1.ITEM_ID_LEVEL_2)))
                        {
                            this._clsBarcodeResults.ItemIDLevel2 = new clsBarcodeGroup();
                            this._clsBarcodeResults.ItemIDLevel2.DataID = StringEnum.GetStringValue(DataIdentifiers2_1.ITEM_ID_LEVEL_2);
                            this._clsBarcodeResults.ItemIDLevel2.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_1.ITEM_ID_LEVEL_2).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_1.ITEM_ID_LEVEL_2).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_1.QUANTITY)))
                        {
                            this._clsBarcodeResults.Quantity = new clsBarcodeGroup();
                            this._clsBarcodeResults.Quantity.DataID = StringEnum.GetStringValue(DataIdentifiers2_1.QUANTITY);
                            this._clsBarcodeResults.Quantity.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_1.QUANTITY).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_1.QUANTITY).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_1.SERIAL_NUMBER)))
                        {
                            this._clsBarcodeResults.SerialNumber = new clsBarcodeGroup();
                            this._clsBarcodeResults.SerialNumber.DataID = StringEnum.GetStringValue(DataIdentifiers2_1.SERIAL_NUMBER);
                            this._clsBarcodeResults.SerialNumber.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_1.SERIAL_NUMBER).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_1.SERIAL_NUMBER).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_1.SERIAL_NUMBER_LEVEL_2)))
                        {
                            this._clsBarcodeResults.SerialNumberLevel2 = new clsBarcodeGroup();
                            this._clsBarcodeResults.SerialNumberLevel2.DataID = StringEnum.GetStringValue(DataIdentifiers2_1.SERIAL_NUMBER_LEVEL_2);
                            this._clsBarcodeResults.SerialNumberLevel2.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_1.SERIAL_NUMBER_LEVEL_2).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_1.SERIAL_NUMBER_LEVEL_2).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_1.SOFTWARE_VERSION)))
                        {
                            this._clsBarcodeResults.SoftwareVersion = new clsBarcodeGroup();
                            this._clsBarcodeResults.SoftwareVersion.DataID = StringEnum.GetStringValue(DataIdentifiers2_1.SOFTWARE_VERSION);
                            this._clsBarcodeResults.SoftwareVersion.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_1.SOFTWARE_VERSION).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_1.SOFTWARE_VERSION).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_1.MAC)))
                        {
                            this._clsBarcodeResults.MAC = new clsBarcodeGroup();
                            this._clsBarcodeResults.MAC.DataID = StringEnum.GetStringValue(DataIdentifiers2_1.MAC);
                            this._clsBarcodeResults.MAC.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_1.MAC).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_1.MAC).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_1.MANUFACTURER)))
                        {
                            this._clsBarcodeResults.Manufacturer = new clsBarcodeGroup();
                            this._clsBarcodeResults.Manufacturer.DataID = StringEnum.GetStringValue(DataIdentifiers2_1.MANUFACTURER);
                            this._clsBarcodeResults.Manufacturer.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_1.MANUFACTURER).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_1.MANUFACTURER).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_1.WORK_ORDER_NUMBER)))
                        {
                            this._clsBarcodeResults.WorkOrderNumber = new clsBarcodeGroup();
                            this._clsBarcodeResults.WorkOrderNumber.DataID = StringEnum.GetStringValue(DataIdentifiers2_1.WORK_ORDER_NUMBER);
                            this._clsBarcodeResults.WorkOrderNumber.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_1.WORK_ORDER_NUMBER).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_1.WORK_ORDER_NUMBER).Length);
                        }
                        else if (dataGroup.StartsWith(StringEnum.GetStringValue(DataIdentifiers2_1.BARCODE_VERSION)))
                        {
                            // The version element is tested last; no earlier identifier begins
                            // with "Y", so the order does not hide it.
                            this._clsBarcodeResults.VersionGroup = new clsBarcodeGroup();
                            this._clsBarcodeResults.VersionGroup.DataID = StringEnum.GetStringValue(DataIdentifiers2_1.BARCODE_VERSION);
                            // For "Y21" this stores "21", the version string without its dot as
                            // GenerateBarcodeContent writes it.
                            this._clsBarcodeResults.VersionGroup.Data = dataGroup.Substring(StringEnum.GetStringValue(DataIdentifiers2_1.BARCODE_VERSION).Length, dataGroup.Length - StringEnum.GetStringValue(DataIdentifiers2_1.BARCODE_VERSION).Length);
                        }
                        else
                        {
                            // As in the 2.0 parser, unmatched groups are kept whole.
                            this._clsBarcodeResults.UnknownDataItems.Add(dataGroup);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Wrapped in an exception named after this method, as in ProcessVersion2_0.
                throw new Exception("clsBarcodeHandler: ProcessVersion2_1", ex);
            }
        }
        #endregion
    }
}
