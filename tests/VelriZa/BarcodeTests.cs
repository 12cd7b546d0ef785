/*
 * Checks clsBarcodeHandler. ProcessScan reads a scan's header to choose type, version and format,
 * splits the rest into data-identifier records and fills the named fields of the results. Those
 * results are kept in Results, and the scan text in OriginalScan. When parsing fails, ProcessScan
 * throws, clears Results and keeps the scan text. GenerateBarcodeContent builds content from
 * identifier and value pairs in the layout of a given type and version, and the 2.0 and 2.1
 * outputs are parsed back with ProcessScan. The look-ups map identifier names, enum text and type
 * or version strings.
 */
using System;
using System.Collections.Specialized;
using System.Linq;

using VelriZa.Barcode;
using Xunit;

namespace VelriZa.Tests
{
    /// <summary>
    /// Barcode parsing (ProcessScan), content generation and the identifier look-ups.
    /// </summary>
    public class BarcodeTests
    {
        [Fact]
        public void ProcessScan_OneDimension_PlainAndPartNumber()
        {
            clsBarcodeHandler clsHandler = new clsBarcodeHandler();

            // Plain text with no known prefix becomes a 1-D V1.0 scan with an empty data
            // identifier, and the whole text becomes the part number.
            clsBarcodeResults clsPlain = clsHandler.ProcessScan("ABC-123");
            Assert.Equal(clsBarcodeHandler.BarcodeTypes.ONE_DIMENSION, clsPlain.Type);
            Assert.Equal(clsBarcodeHandler.BarcodeVersions.V1_0, clsPlain.Version);
            Assert.Equal("", clsPlain.ManufacturerPartNumber.DataID);
            Assert.Equal("ABC-123", clsPlain.ManufacturerPartNumber.Data);
            Assert.Equal("ABC-123", clsPlain.PartNumber);

            // A leading P is read as the part-number identifier, giving V1.1, and the part number
            // keeps only the digits after it.
            clsBarcodeResults clsPart = clsHandler.ProcessScan("P4711");
            Assert.Equal(clsBarcodeHandler.BarcodeVersions.V1_1, clsPart.Version);
            Assert.Equal("P", clsPart.ManufacturerPartNumber.DataID);
            Assert.Equal("4711", clsPart.PartNumber);
            // Results holds the very object ProcessScan returned.
            Assert.Same(clsPart, clsHandler.Results);
        }

        [Fact]
        public void ProcessScan_TwoDimension2_0_StandardAndVelrirelHeader()
        {
            clsBarcodeHandler clsHandler = new clsBarcodeHandler();
            // Format 05, then records separated by ↔, each a data identifier followed by its data,
            // and ▲♦ at the end. XFOO matches no field and lands whole in UnknownDataItems.
            string strBody = "05↔P12345↔1PMFG-77↔S000123↔12D20240315↔LLOC7↔XFOO▲♦";

            // The same body is tried under both headers, with and without the leading apostrophe,
            // and each must give identical results.
            foreach (string strScan in new[] { "[)>▲" + strBody, "'[)>▲" + strBody })
            {
                clsBarcodeResults clsResults = clsHandler.ProcessScan(strScan);
                Assert.Equal(clsBarcodeHandler.BarcodeTypes.TWO_DIMENSION, clsResults.Type);
                Assert.Equal(clsBarcodeHandler.BarcodeVersions.V2_0, clsResults.Version);
                Assert.Equal(clsBarcodeHandler.BarcodeFormats.FIVE, clsResults.Format);
                Assert.Equal("12345", clsResults.CustomerPartNumber.Data);
                Assert.Equal("1P", clsResults.ManufacturerPartNumber.DataID);
                Assert.Equal("MFG-77", clsResults.ManufacturerPartNumber.Data);
                Assert.Equal("000123", clsResults.SerialNumber.Data);
                Assert.Equal("12D", clsResults.DateCode.DataID);
                Assert.Equal("20240315", clsResults.DateCode.Data);
                Assert.Equal("LOC7", clsResults.Location.Data);
                Assert.Equal(new[] { "XFOO" }, clsResults.UnknownDataItems.Cast<string>());
            }
        }

        [Fact]
        public void ProcessScan_TwoDimension2_1()
        {
            // The 2.1 layout separates records with ~] and ends with ~~~D. Y carries the version
            // group, Q the quantity, 20P the level 1 item ID and 1V the manufacturer.
            clsBarcodeResults clsResults = new clsBarcodeHandler().ProcessScan("[)>~~06~]Y21~]Q5~]20PITEM~]1VACME~~~D");

            Assert.Equal(clsBarcodeHandler.BarcodeTypes.TWO_DIMENSION, clsResults.Type);
            Assert.Equal(clsBarcodeHandler.BarcodeVersions.V2_1, clsResults.Version);
            Assert.Equal(clsBarcodeHandler.BarcodeFormats.SIX, clsResults.Format);
            Assert.Equal("21", clsResults.VersionGroup.Data);
            Assert.Equal("5", clsResults.Quantity.Data);
            Assert.Equal("20P", clsResults.ItemIDLevel1.DataID);
            Assert.Equal("ITEM", clsResults.ItemIDLevel1.Data);
            Assert.Equal("ACME", clsResults.Manufacturer.Data);
        }

        [Fact]
        public void ProcessScan_VelrirelSerial()
        {
            // A scan starting with S is taken as a 2-D serial, while P4711 above stays 1-D.
            clsBarcodeResults clsResults = new clsBarcodeHandler().ProcessScan("S12345");

            Assert.Equal(clsBarcodeHandler.BarcodeTypes.TWO_DIMENSION, clsResults.Type);
            Assert.Equal(clsBarcodeHandler.BarcodeVersions.VELRIREL, clsResults.Version);
            Assert.Equal("S", clsResults.SerialNumber.DataID);
            Assert.Equal("12345", clsResults.SerialNumber.Data);
        }

        [Fact]
        public void ProcessScan_Failure_ClearsResultsKeepsScan()
        {
            clsBarcodeHandler clsHandler = new clsBarcodeHandler();
            clsHandler.ProcessScan("P1");

            // Header and trailer with nothing between: the format trailer cannot be stripped.
            Exception ex = Assert.Throws<Exception>(() => clsHandler.ProcessScan("[)>▲♦"));
            // The message names the method that failed.
            Assert.Equal("clsBarcodeHandler: ProcessVersion2_0", ex.Message);
            // After a failure Results is null, even though an earlier scan had succeeded.
            Assert.Null(clsHandler.Results);
            Assert.Equal("[)>▲♦", clsHandler.OriginalScan);
        }

        [Fact]
        public void GenerateBarcodeContent_ParsesBack()
        {
            clsBarcodeHandler clsHandler = new clsBarcodeHandler();
            NameValueCollection colData = new NameValueCollection { { "P", "12345" }, { "Q", "10" } };

            string str2_0 = clsHandler.GenerateBarcodeContent((int)clsBarcodeHandler.BarcodeTypes.TWO_DIMENSION, (int)clsBarcodeHandler.BarcodeVersions.V2_0, colData);
            // P and Q are written in the order they were added, each after ↔, inside the 2.0
            // header and trailer.
            Assert.Equal("[)>▲05↔P12345↔Q10▲♦", str2_0);
            clsBarcodeResults clsResults = clsHandler.ProcessScan(str2_0);
            Assert.Equal(clsBarcodeHandler.BarcodeVersions.V2_0, clsResults.Version);
            Assert.Equal("12345", clsResults.CustomerPartNumber.Data);
            Assert.Equal("10", clsResults.Quantity.Data);

            string str2_1 = clsHandler.GenerateBarcodeContent((int)clsBarcodeHandler.BarcodeTypes.TWO_DIMENSION, (int)clsBarcodeHandler.BarcodeVersions.V2_1, colData);
            // The same pairs in 2.1 form gain a Y21 version record ahead of them.
            Assert.Equal("[)>~~06~]Y21~]P12345~]Q10~~~D", str2_1);
            clsResults = clsHandler.ProcessScan(str2_1);
            Assert.Equal(clsBarcodeHandler.BarcodeVersions.V2_1, clsResults.Version);
            Assert.Equal("21", clsResults.VersionGroup.Data);
            Assert.Equal("12345", clsResults.CustomerPartNumber.Data);
            Assert.Equal("10", clsResults.Quantity.Data);

            // 1-D V1.1 content reads back as part number 12345, the P value.
            string str1_1 = clsHandler.GenerateBarcodeContent((int)clsBarcodeHandler.BarcodeTypes.ONE_DIMENSION, (int)clsBarcodeHandler.BarcodeVersions.V1_1, colData);
            Assert.Equal("12345", clsHandler.ProcessScan(str1_1).PartNumber);

            // 1-D V1.0 and QR carry the first value unchanged.
            Assert.Equal("12345", clsHandler.GenerateBarcodeContent((int)clsBarcodeHandler.BarcodeTypes.ONE_DIMENSION, (int)clsBarcodeHandler.BarcodeVersions.V1_0, colData));
            Assert.Equal("12345", clsHandler.GenerateBarcodeContent((int)clsBarcodeHandler.BarcodeTypes.QR_CODE, 0, colData));
        }

        [Fact]
        public void GenerateBarcodeContent_EmptyThrows_UnhandledGivesEmpty()
        {
            clsBarcodeHandler clsHandler = new clsBarcodeHandler();
            NameValueCollection colData = new NameValueCollection { { "P", "1" } };

            // An empty collection throws this message before anything else is produced.
            Exception ex = Assert.Throws<Exception>(() => clsHandler.GenerateBarcodeContent(1, 1, new NameValueCollection()));
            Assert.Equal("No arguments were specified.", ex.Message);
            // Type NONE, or a version that does not belong to the type, gives "" instead of
            // throwing.
            Assert.Equal("", clsHandler.GenerateBarcodeContent((int)clsBarcodeHandler.BarcodeTypes.NONE, 1, colData));
            Assert.Equal("", clsHandler.GenerateBarcodeContent((int)clsBarcodeHandler.BarcodeTypes.ONE_DIMENSION, (int)clsBarcodeHandler.BarcodeVersions.V2_0, colData));
            Assert.Equal("", clsHandler.GenerateBarcodeContent((int)clsBarcodeHandler.BarcodeTypes.TWO_DIMENSION, (int)clsBarcodeHandler.BarcodeVersions.V1_0, colData));
        }

        [Fact]
        public void LookUps_IdentifiersAndEnumStrings()
        {
            clsBarcodeHandler clsHandler = new clsBarcodeHandler();

            NameValueCollection colIdentifiers = clsHandler.GetDataIdentifiers();
            // Twenty identifiers, keyed by field name and valued by their identifier text.
            Assert.Equal(20, colIdentifiers.Count);
            Assert.Equal("1P", colIdentifiers["MANUFACTURER_PART_NUMBER"]);
            Assert.Equal("Y", colIdentifiers["BARCODE_VERSION"]);

            Assert.Equal("Velrirel/Bratero", clsHandler.GetEnumStringValue(clsBarcodeHandler.BarcodeVersions.VELRIREL));
            // An enum member with no string value of its own gives its member name.
            Assert.Equal("Monday", clsHandler.GetEnumStringValue(DayOfWeek.Monday));

            Assert.Equal(clsBarcodeHandler.BarcodeTypes.QR_CODE, clsBarcodeHandler.GetBarcodeTypeEnum("QR"));
            // Text that matches no type gives NONE.
            Assert.Equal(clsBarcodeHandler.BarcodeTypes.NONE, clsBarcodeHandler.GetBarcodeTypeEnum("3-D"));
            Assert.Equal(clsBarcodeHandler.BarcodeVersions.V2_1, clsBarcodeHandler.GetBarcodeVersionEnum("2.1"));
        }
    }
}
