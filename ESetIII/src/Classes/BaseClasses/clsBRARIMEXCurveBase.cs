#region "Header Imports"

using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

using VelriZa.ErrorHandling;

using ESetIII.Interfaces;

#endregion

namespace ESetIII.Classes.BaseClasses
{
    /// <summary>
    /// Base of the fuse, relay and custom curves. It holds a curve's record (name, number, types),
    /// its editor data (points and the four time values), reads and writes the curve files, and
    /// turns a curve into the Intel-HEX lines the controls upload to the device.
    /// </summary>
    public abstract class clsBRARIMEXCurveBase : ITSGCurve, IDisposable
    {
        #region "Enumerations"

        /// <summary>
        /// Kinds of curve. The names are compared with settings.xml and .st3 text, and the numbers
        /// with legacy .set files (stored value + 1).
        /// </summary>
        public enum CurveTypes { NONE = 0, FUSE = 1, RELAY = 2, CUSTOM = 3, DISABLED = 4, UNKNOWN = 5 }

        /// <summary>
        /// Targets of a curve export.
        /// </summary>
        public enum EXPORT_TYPE { CLIPBOARD = 0, EXCEL = 1 }

        #endregion

        #region "Constants"

        // ---------------------------------------------------------------------------------------
        // Curve-table layout. The firmware's table layout is not known from the program; these
        // values are a provisional choice, unverified against the firmware,
        // and kept in this one place. Each table is four 256-byte blocks in program memory:
        // TimeMS, TimeLS, CurrentMS, CurrentLS (1024 bytes, 64 records of 16 data bytes).
        // ---------------------------------------------------------------------------------------

        /// <summary>Number of generated points, one table entry each.</summary>
        private const int TABLE_POINTS = 256;

        /// <summary>Data bytes per Intel-HEX record (22-byte upload lines).</summary>
        private const int RECORD_DATA_BYTES = 16;

        /// <summary>Program-memory address of the phase table, V2 and single-phase V3.</summary>
        private const int PHASE_TABLE_ADDR = 0x7000;

        /// <summary>Program-memory address of the ground table, V2.</summary>
        private const int GROUND_TABLE_ADDR = 0x7400;

        /// <summary>Program-memory address of the phase table, three-phase V3.</summary>
        private const int PHASE_TABLE_ADDR_TYPE3 = 0x7800;

        /// <summary>Program-memory address of the ground table, three-phase V3.</summary>
        private const int GROUND_TABLE_ADDR_TYPE3 = 0x7C00;

        /// <summary>Seconds per time count on the old model (milliseconds, 16 bits).</summary>
        private const double TIME_LSB_OLD = 0.001;

        /// <summary>Seconds per time count on the new model (1000 s gives 62500 counts).</summary>
        private const double TIME_LSB_NEW = 0.016;

        // ---------------------------------------------------------------------------------------

        /// <summary>Fuse curves store the minimum trip 2.2 times higher (read back as raw / 2.2).</summary>
        private const double FUSE_MIN_TRIP_FACTOR = 2.2;

        /// <summary>Magic of a fuse/relay definition carried in Intel HEX.</summary>
        private const string HEX_CURVE_MAGIC = "CRV1";

        /// <summary>Number format of the export (8 significant digits hide rounding noise).</summary>
        private const string EXPORT_FORMAT = "G8";

        private const string TABLE_CURVE = "curve";
        private const string TABLE_POINT = "point";

        #endregion

        #region "Class Level Declarations"

        /// <summary>
        /// The shared state, passed by reference to the error handling and logging.
        /// </summary>
        protected VelriZa.State.clsState _sfkState = null;

        /// <summary>
        /// The curve file name with its extension and without a folder.
        /// </summary>
        protected string _strFilename = string.Empty;

        /// <summary>
        /// The kind of curve.
        /// </summary>
        protected CurveTypes _ctpCurveType = CurveTypes.NONE;

        /// <summary>
        /// The control type the curve belongs to; MVI types keep custom curves in "Model I".
        /// </summary>
        protected clsBRARIMEXBase.ControlTypes _typControlType = clsBRARIMEXBase.ControlTypes.NONE;

        private string _strName = string.Empty;
        private string _strDescription = string.Empty;
        private ArrayList _aryCurvePoints = new ArrayList();
        private List<string> _lstUploadData = new List<string>();
        private List<string> _lstGroundUploadData = new List<string>();
        private bool _blnLoaded = false;
        private bool _blnDisposed = false;

        #endregion

        #region "Constructors"

        /// <summary>
        /// Creates an empty curve.
        /// </summary>
        /// <param name="sfkState">The VelriZa clsState object.</param>
        protected clsBRARIMEXCurveBase(ref VelriZa.State.clsState sfkState)
        {
            _sfkState = sfkState;
            MinTrip = "30";
            Adder = "0";
            Multiplier = "1";
            MinRspTime = "0";
        }

        /// <summary>
        /// Creates a copy of a curve, with its own copy of the points. Upload data is not copied.
        /// </summary>
        /// <param name="cls">The curve to copy.</param>
        protected clsBRARIMEXCurveBase(clsBRARIMEXCurveBase cls)
        {
            _sfkState = cls._sfkState;
            CopyCurveData(cls);
        }

        #endregion

        #region "Properties"

        /// <summary>The display name of the curve.</summary>
        public string Name
        {
            get { return _strName; }
            set { _strName = value ?? string.Empty; }
        }

        /// <summary>The curve number sent to the device.</summary>
        public int Number { get; set; }

        /// <summary>The description kept in settings.xml.</summary>
        public string Description
        {
            get { return _strDescription; }
            set { _strDescription = value ?? string.Empty; }
        }

        /// <summary>The curve file name with extension; ".crv" files are XML, others Intel HEX.</summary>
        public string Filename
        {
            get { return _strFilename; }
            set { _strFilename = value ?? string.Empty; }
        }

        /// <summary>Whether the curve is offered in the curve list.</summary>
        public bool Selected { get; set; }

        /// <summary>Whether the curve is a phase, ground or all-purpose curve.</summary>
        public clsControlSetting.SettingTypes SettingType { get; set; }

        /// <summary>The control type the curve belongs to.</summary>
        public clsBRARIMEXBase.ControlTypes ControlType
        {
            get { return _typControlType; }
            set { _typControlType = value; }
        }

        /// <summary>The kind of curve.</summary>
        public CurveTypes CurveType
        {
            get { return _ctpCurveType; }
            set { _ctpCurveType = value; }
        }

        /// <summary>The curve points (clsCurvePoint), percent of minimum trip rising, time falling.</summary>
        public ArrayList CurvePoints
        {
            get { return _aryCurvePoints; }
            set { _aryCurvePoints = value ?? new ArrayList(); }
        }

        /// <summary>The minimum trip in user units.</summary>
        public string MinTrip { get; set; }

        /// <summary>The time adder in seconds.</summary>
        public string Adder { get; set; }

        /// <summary>The time multiplier.</summary>
        public string Multiplier { get; set; }

        /// <summary>The minimum response time in seconds; 0 takes the last point's time.</summary>
        public string MinRspTime { get; set; }

        /// <summary>The points (clsCurvePoint) the last upload file was generated from.</summary>
        public ArrayList LastGeneratedData { get; set; }

        /// <summary>The bytes of all loaded phase upload lines.</summary>
        public int TotalCurveBytes
        {
            get { return CountBytes(_lstUploadData); }
        }

        /// <summary>The bytes of all loaded ground upload lines.</summary>
        public int TotalGroundCurveBytes
        {
            get { return CountBytes(_lstGroundUploadData); }
        }

        #endregion

        #region "Public Methods"

        /// <summary>
        /// Loads the curve from its file; each curve kind knows its folder.
        /// </summary>
        /// <returns>True if the curve was loaded.</returns>
        public abstract bool LoadCurveData();

        /// <summary>
        /// Saves the curve as a .crv file in the custom curves folder ("Model I" for MVI controls,
        /// else "Model II"), the folder the custom curve loads from.
        /// </summary>
        /// <returns>True if the file was written.</returns>
        public virtual bool SaveCurveData()
        {
            bool blnRetVal = false;
            string strPath = string.Empty;
            string strDirectory = string.Empty;

            try
            {
                strPath = GetCustomCurvesDirectory() + _strFilename;

                strDirectory = Path.GetDirectoryName(strPath);
                if (!string.IsNullOrEmpty(strDirectory))
                    Directory.CreateDirectory(strDirectory);

                using (DataSet ds = CreateCurveDataSet())
                {
                    ds.WriteXml(strPath);
                }

                blnRetVal = true;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }

            return blnRetVal;
        }

        /// <summary>
        /// Drops the points, generated data and upload data.
        /// </summary>
        public virtual void ClearCurveData()
        {
            _aryCurvePoints = new ArrayList();
            LastGeneratedData = null;
            ClearUploadData();
            _blnLoaded = false;
        }

        /// <summary>
        /// Returns the curve's values for the legacy (MVI) settings, loading the curve first if needed.
        /// </summary>
        /// <returns>A clsSettings with the curve's values.</returns>
        public clsSettings GetLegacyValues()
        {
            clsSettings cls = null;

            try
            {
                if (!_blnLoaded)
                    LoadCurveData();

                // The editor stores these in the current culture; the controls parse them invariantly.
                cls = new clsSettings();
                cls.MinimumTrip = FormatNumber(ParseNumber(MinTrip, 30));
                cls.Adder = FormatNumber(ParseNumber(Adder, 0));
                cls.Multiplier = FormatNumber(ParseNumber(Multiplier, 1));
                cls.MinimumResponseTime = FormatNumber(ParseNumber(MinRspTime, 0));
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }

            return cls;
        }

        /// <summary>
        /// Takes the values read from an MVI device; values not read (null or empty) are kept.
        /// </summary>
        /// <param name="cls">The settings read from the device.</param>
        /// <returns>True if the values were taken.</returns>
        public bool SetLegacyValues(clsSettings cls)
        {
            bool blnRetVal = false;

            try
            {
                if (!_blnLoaded)
                    LoadCurveData();

                MinTrip = Pick(cls.MinimumTrip, MinTrip);
                Adder = Pick(cls.Adder, Adder);
                Multiplier = Pick(cls.Multiplier, Multiplier);
                MinRspTime = Pick(cls.MinimumResponseTime, MinRspTime);

                blnRetVal = true;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }

            return blnRetVal;
        }

        /// <summary>
        /// Takes the upload settings (user units): the ground values for a ground curve, else the
        /// phase values. Null or empty values are skipped; cls is not changed.
        /// </summary>
        /// <param name="cls">The settings to upload.</param>
        /// <returns>True if the values were taken.</returns>
        public bool SetValues(clsSettings cls)
        {
            bool blnRetVal = false;
            bool blnGround = false;

            try
            {
                blnGround = (SettingType == clsControlSetting.SettingTypes.GROUND);

                MinTrip = Pick(blnGround ? cls.GFIMinimumTrip : cls.MinimumTrip, MinTrip);
                Adder = Pick(blnGround ? cls.GFIAdder : cls.Adder, Adder);
                Multiplier = Pick(blnGround ? cls.GFIMultiplier : cls.Multiplier, Multiplier);
                MinRspTime = Pick(blnGround ? cls.GFIMinimumResponseTime : cls.MinimumResponseTime, MinRspTime);

                blnRetVal = true;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }

            return blnRetVal;
        }

        /// <summary>
        /// Writes the curve number, divisor, scaler and raw minimum trip the device needs into the
        /// settings: the GFI fields for a ground curve, else the phase fields. Adder, multiplier
        /// and minimum response time are left as they are.
        /// </summary>
        /// <param name="cls">The settings to upload.</param>
        /// <returns>True if the values were written.</returns>
        public bool GetValues(ref clsSettings cls)
        {
            bool blnRetVal = false;
            int intRaw = 0;
            int intDivisor = 0;
            int intScaler = 0;

            try
            {
                ComputeMinTripEncoding(out intRaw, out intDivisor, out intScaler);

                if (SettingType == clsControlSetting.SettingTypes.GROUND)
                {
                    cls.GFICurveNumber = Number;
                    cls.GFIDivisor = intDivisor.ToString(CultureInfo.InvariantCulture);
                    cls.GFIScaler = intScaler.ToString(CultureInfo.InvariantCulture);
                    cls.GFIMinimumTrip = intRaw.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    cls.CurveNumber = Number;
                    cls.Divisor = intDivisor.ToString(CultureInfo.InvariantCulture);
                    cls.Scaler = intScaler.ToString(CultureInfo.InvariantCulture);
                    cls.MinimumTrip = intRaw.ToString(CultureInfo.InvariantCulture);
                }

                blnRetVal = true;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }

            return blnRetVal;
        }

        /// <summary>
        /// Returns the text of a curve type for messages.
        /// </summary>
        /// <param name="typ">The curve type.</param>
        /// <returns>"Fuse", "Relay", "Custom", "Disabled", "None" or "Unknown".</returns>
        public static string GetCurveTypeString(CurveTypes typ)
        {
            switch (typ)
            {
                case CurveTypes.FUSE: return "Fuse";
                case CurveTypes.RELAY: return "Relay";
                case CurveTypes.CUSTOM: return "Custom";
                case CurveTypes.DISABLED: return "Disabled";
                case CurveTypes.NONE: return "None";
                default: return "Unknown";
            }
        }

        /// <summary>
        /// Generates the phase table (V2, single-phase V3) and writes it as an Intel-HEX file.
        /// </summary>
        /// <param name="blnUseCurve">False shifts the times down by the user-curve adder.</param>
        /// <returns>The full path of the file, empty on failure.</returns>
        public string CreateUploadCurveFile(bool blnUseCurve)
        {
            return CreateUploadFile(() => GeneratePoints(blnUseCurve, true), false, true, PHASE_TABLE_ADDR);
        }

        /// <summary>
        /// Generates the phase table of the three-phase V3 control as an Intel-HEX file.
        /// </summary>
        /// <returns>The full path of the file, empty on failure.</returns>
        public string CreateUploadCurveFileType3()
        {
            return CreateUploadFile(() => GeneratePoints(true, true), false, true, PHASE_TABLE_ADDR_TYPE3);
        }

        /// <summary>
        /// Generates the ground table from this curve's own points as an Intel-HEX file.
        /// </summary>
        /// <param name="blnNewModel">True for the new model's time range and resolution.</param>
        /// <param name="blnUseCurve">False shifts the times down by the user-curve adder.</param>
        /// <returns>The full path of the file, empty on failure.</returns>
        public string CreateUploadGrndCurveFile(bool blnNewModel, bool blnUseCurve)
        {
            return CreateUploadFile(() => GeneratePoints(blnUseCurve, blnNewModel), true, blnNewModel, GROUND_TABLE_ADDR);
        }

        /// <summary>
        /// Generates the ground table of the three-phase V3 control as an Intel-HEX file.
        /// </summary>
        /// <returns>The full path of the file, empty on failure.</returns>
        public string CreateUploadGrndCurveFileType3()
        {
            return CreateUploadFile(() => GeneratePoints(true, true), true, true, GROUND_TABLE_ADDR_TYPE3);
        }

        /// <summary>
        /// Generates the ground table on the phase curve's time axis: LastGeneratedData (copied
        /// from the phase curve) gives the times, this curve's points the ground percents.
        /// </summary>
        /// <param name="dblMinAmp">Lowest ground percent (0.1 x the GFI minimum trip).</param>
        /// <param name="dblMaxAmp">Highest ground percent.</param>
        /// <param name="dblMultiplier">Time multiplier of the ground points; 0 or less counts as 1.</param>
        /// <param name="dblAdder">Time adder of the ground points, s.</param>
        /// <param name="blnUseCurve">False lowers the minimum response time by the user-curve adder.</param>
        /// <returns>The full path of the file, empty on failure.</returns>
        public string CreateUploadGrndCurveFileOCTime(double dblMinAmp, double dblMaxAmp, double dblMultiplier, double dblAdder, bool blnUseCurve)
        {
            string strRetVal = string.Empty;
            ArrayList aryPhasePoints = null;
            ArrayList aryPoints = null;

            try
            {
                if (_aryCurvePoints.Count < 2)
                    return strRetVal;

                // Without phase data (the MVI path never generated it) the own points give the times.
                aryPhasePoints = LastGeneratedData;
                if (aryPhasePoints == null || aryPhasePoints.Count == 0)
                    aryPhasePoints = GeneratePoints(blnUseCurve, true);

                if (dblMultiplier <= 0)
                    dblMultiplier = 1;

                using (clsGrapher objGrapher = new clsGrapher(ref _sfkState))
                {
                    aryPoints = objGrapher.ComputeGroundCurve(_aryCurvePoints, ParseNumber(MinRspTime, 0), dblMinAmp, dblMaxAmp,
                        aryPhasePoints, blnUseCurve, dblMultiplier, dblAdder, 1, 0);
                }

                strRetVal = CreateUploadFile(() => aryPoints, true, true, GROUND_TABLE_ADDR);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }

            return strRetVal;
        }

        /// <summary>
        /// Loads the lines of an Intel-HEX upload file as the phase upload data.
        /// </summary>
        /// <param name="strFilename">The full path of the file.</param>
        /// <returns>True if the file was read; false if it is missing or not valid Intel HEX.</returns>
        public bool LoadCurveHEXUploadData(string strFilename)
        {
            bool blnFound = false;
            return LoadUploadData(strFilename, false, null, out blnFound);
        }

        /// <summary>
        /// Loads an MVI curve time file (TIME_nn.HEX) unchanged as the phase upload data.
        /// </summary>
        /// <param name="strFilename">The full path of the file.</param>
        /// <param name="strCurveTypeRecord">The start of the curve-type record, e.g. ":083FD600".</param>
        /// <param name="blnCurveTypeRecFound">True if a line of the file starts with that record.</param>
        /// <returns>True if the file was read; false if it is missing or not valid Intel HEX.</returns>
        public bool LoadCurveHEXUploadDataTypeI(string strFilename, string strCurveTypeRecord, out bool blnCurveTypeRecFound)
        {
            return LoadUploadData(strFilename, false, strCurveTypeRecord, out blnCurveTypeRecFound);
        }

        /// <summary>
        /// Loads the lines of an Intel-HEX upload file as the ground upload data.
        /// </summary>
        /// <param name="strFilename">The full path of the file.</param>
        /// <returns>True if the file was read; false if it is missing or not valid Intel HEX.</returns>
        public bool LoadGroundCurveHEXUploadData(string strFilename)
        {
            bool blnFound = false;
            return LoadUploadData(strFilename, true, null, out blnFound);
        }

        /// <summary>
        /// Returns one phase upload line ("3A…" hex), or an empty string past the end.
        /// </summary>
        /// <param name="intIndex">The zero based line index.</param>
        /// <returns>The line, or string.Empty when there is none.</returns>
        public string GetUploadCurveData(int intIndex)
        {
            return (intIndex >= 0 && intIndex < _lstUploadData.Count) ? _lstUploadData[intIndex] : string.Empty;
        }

        /// <summary>
        /// Returns one ground upload line ("3A…" hex), or an empty string past the end.
        /// </summary>
        /// <param name="intIndex">The zero based line index.</param>
        /// <returns>The line, or string.Empty when there is none.</returns>
        public string GetUploadGroundCurveData(int intIndex)
        {
            return (intIndex >= 0 && intIndex < _lstGroundUploadData.Count) ? _lstGroundUploadData[intIndex] : string.Empty;
        }

        /// <summary>
        /// Takes over the record and data of another curve (its own copy of the points) and drops
        /// this curve's upload and generated data.
        /// </summary>
        /// <param name="cls">The curve to copy from.</param>
        /// <returns>True if copied; false for null.</returns>
        public bool CopyCurveData(clsBRARIMEXCurveBase cls)
        {
            bool blnRetVal = false;
            ArrayList aryPoints = null;

            try
            {
                if (cls == null)
                    return false;

                Name = cls.Name;
                Number = cls.Number;
                Description = cls.Description;
                Filename = cls.Filename;
                Selected = cls.Selected;
                SettingType = cls.SettingType;
                ControlType = cls.ControlType;
                CurveType = cls.CurveType;
                MinTrip = cls.MinTrip;
                Adder = cls.Adder;
                Multiplier = cls.Multiplier;
                MinRspTime = cls.MinRspTime;
                aryPoints = cls.CurvePoints;
                _aryCurvePoints = new ArrayList();
                foreach (clsCurvePoint pnt in aryPoints)
                    _aryCurvePoints.Add(new clsCurvePoint { Number = pnt.Number, PercentMinTrip = pnt.PercentMinTrip, Time = pnt.Time });
                _blnLoaded = cls._blnLoaded;
                LastGeneratedData = null;
                ClearUploadData();

                blnRetVal = true;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }

            return blnRetVal;
        }

        /// <summary>
        /// Two curves are the same curve when type, setting type and name (ignoring case) match.
        /// </summary>
        /// <param name="obj">The object to compare.</param>
        /// <returns>True for the same curve.</returns>
        public override bool Equals(object obj)
        {
            clsBRARIMEXCurveBase cls = obj as clsBRARIMEXCurveBase;

            return cls != null && cls.CurveType == CurveType && cls.SettingType == SettingType
                && string.Equals(cls.Name, Name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A hash that agrees with Equals.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(_strName) ^ ((int)_ctpCurveType << 4) ^ (int)SettingType;
        }

        /// <summary>
        /// Copies the curve's export text (tab separated) to the clipboard. UI thread only.
        /// </summary>
        /// <param name="blnIsGround">True labels the export as a ground curve.</param>
        public void ExportToClipboard(bool blnIsGround)
        {
            try
            {
                System.Windows.Clipboard.SetText(GetExportText(blnIsGround));
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Writes the curve's export text (tab separated, which spreadsheet programs open) to a file.
        /// </summary>
        /// <param name="strDirectory">The export folder, ending in a separator.</param>
        /// <param name="strFilename">The file name, e.g. "Curve (2).xls".</param>
        /// <param name="blnIsGround">True labels the export as a ground curve.</param>
        public void ExportToExcel(string strDirectory, string strFilename, bool blnIsGround)
        {
            try
            {
                Directory.CreateDirectory(strDirectory);

                // The same concatenation the caller checks against overwriting.
                File.WriteAllText(strDirectory + strFilename, GetExportText(blnIsGround), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Releases the curve's data.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region "Protected Methods"

        /// <summary>
        /// Releases the curve's data; safe to call twice.
        /// </summary>
        /// <param name="disposing">A value indicating whether or not to dispose.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_blnDisposed)
            {
                ClearCurveData();
                _sfkState = null;

                _blnDisposed = true;
            }
        }

        /// <summary>
        /// Loads a .crv (DataSet XML) curve file: table "curve" (one row) and table "point".
        /// A missing file is logged and gives false; the curve keeps its data.
        /// </summary>
        /// <param name="strPath">The full path of the file.</param>
        /// <returns>True if the file was loaded.</returns>
        protected bool LoadXMLCurveData(string strPath)
        {
            bool blnRetVal = false;
            XmlReaderSettings settings = null;
            DataRow row = null;
            ArrayList aryPoints = null;

            try
            {
                if (!File.Exists(strPath))
                {
                    LogMessage("LoadXMLCurveData: curve file not found: " + strPath);
                    return false;
                }

                using (DataSet ds = new DataSet())
                {
                    settings = new XmlReaderSettings();
                    settings.DtdProcessing = DtdProcessing.Prohibit;
                    settings.XmlResolver = null;
                    using (XmlReader reader = XmlReader.Create(strPath, settings))
                        ds.ReadXml(reader);

                    row = ds.Tables[TABLE_CURVE].Rows[0];

                    // settings.xml is the authority for name, description and number.
                    if (_strName == string.Empty)
                        Name = GetColumn(row, "name", string.Empty);
                    if (_strDescription == string.Empty)
                        Description = GetColumn(row, "description", string.Empty);
                    if (Number == 0)
                        Number = (int)ParseNumber(GetColumn(row, "number", null), 0);

                    aryPoints = new ArrayList();
                    if (ds.Tables.Contains(TABLE_POINT))
                    {
                        foreach (DataRow rowPoint in ds.Tables[TABLE_POINT].Rows)
                        {
                            aryPoints.Add(new clsCurvePoint
                            {
                                Number = (int)ParseNumber(GetColumn(rowPoint, "number", null), aryPoints.Count + 1),
                                PercentMinTrip = ParseNumber(GetColumn(rowPoint, "percent_min_trip", null), 0),
                                Time = ParseNumber(GetColumn(rowPoint, "time", null), 0)
                            });
                        }
                    }

                    SetCurveData(aryPoints, GetColumn(row, "min_trip", null), GetColumn(row, "adder", null),
                        GetColumn(row, "multiplier", null), GetColumn(row, "min_response_time", null));
                }

                blnRetVal = true;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }

            return blnRetVal;
        }

        /// <summary>
        /// Loads a fuse/relay definition carried in Intel HEX: the data from address 0 is a
        /// little-endian block "CRV1", point count (byte), min trip, adder, multiplier, minimum
        /// response time (float32 each; min trip 0 = not given), then percent/time float32 pairs.
        /// A missing file or a file without the block gives false.
        /// </summary>
        /// <param name="strPath">The full path of the file.</param>
        /// <returns>True if the file was loaded.</returns>
        protected bool LoadHEXCurveData(string strPath)
        {
            bool blnRetVal = false;
            byte[] bytBlock = null;
            ArrayList aryPoints = null;
            int intCount = 0;
            double dblMinTrip = 0;

            try
            {
                if (!File.Exists(strPath))
                {
                    LogMessage("LoadHEXCurveData: curve file not found: " + strPath);
                    return false;
                }

                bytBlock = ReadHexData(strPath);
                if (bytBlock == null || bytBlock.Length < 21 || Encoding.ASCII.GetString(bytBlock, 0, 4) != HEX_CURVE_MAGIC)
                {
                    LogMessage("LoadHEXCurveData: no curve definition in " + strPath);
                    return false;
                }

                intCount = bytBlock[4];
                aryPoints = new ArrayList();
                for (int i = 0; i < intCount; i++)
                {
                    aryPoints.Add(new clsCurvePoint
                    {
                        Number = i + 1,
                        PercentMinTrip = ReadSingle(bytBlock, 21 + i * 8),
                        Time = ReadSingle(bytBlock, 25 + i * 8)
                    });
                }

                dblMinTrip = ReadSingle(bytBlock, 5);
                SetCurveData(aryPoints, dblMinTrip == 0 ? null : FormatNumber(dblMinTrip), FormatNumber(ReadSingle(bytBlock, 9)),
                    FormatNumber(ReadSingle(bytBlock, 13)), FormatNumber(ReadSingle(bytBlock, 17)));

                blnRetVal = true;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }

            return blnRetVal;
        }

        #endregion

        #region "Private Methods"

        /// <summary>
        /// Writes a message to the program log.
        /// </summary>
        private void LogMessage(string strMessage)
        {
            clsLogging.Instance(ref _sfkState).LogMessage("clsBRARIMEXCurveBase - " + strMessage);
        }

        /// <summary>
        /// The custom curves folder with "~" expanded and the model folder added, built as the
        /// custom curve's loader builds it.
        /// </summary>
        private string GetCustomCurvesDirectory()
        {
            string strDirectory = ConfigurationManager.AppSettings[clsDefinitions.REGISTRY_CUSTOM_CURVES_DIR];

            if (strDirectory.Contains(clsDefinitions.REGISTRY_TILDE))
                strDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + strDirectory.Substring(1, strDirectory.Length - 1);

            if (IsMviControl())
                return strDirectory + "\\Model I\\";

            return strDirectory + "\\Model II\\";
        }

        /// <summary>
        /// Replaces the points (ordered by number) and takes the values that are given.
        /// </summary>
        private void SetCurveData(ArrayList aryPoints, string strMinTrip, string strAdder, string strMultiplier, string strMinRspTime)
        {
            aryPoints.Sort(Comparer<object>.Create((a, b) => ((clsCurvePoint)a).Number != ((clsCurvePoint)b).Number
                ? ((clsCurvePoint)a).Number.CompareTo(((clsCurvePoint)b).Number)
                : ((clsCurvePoint)a).PercentMinTrip.CompareTo(((clsCurvePoint)b).PercentMinTrip)));

            _aryCurvePoints = aryPoints;
            MinTrip = Pick(strMinTrip, MinTrip);
            Adder = Pick(strAdder, Adder);
            Multiplier = Pick(strMultiplier, Multiplier);
            MinRspTime = Pick(strMinRspTime, MinRspTime);
            _blnLoaded = true;
        }

        /// <summary>
        /// Builds the .crv DataSet of this curve.
        /// </summary>
        private DataSet CreateCurveDataSet()
        {
            DataSet ds = new DataSet("curve_data");
            DataTable tblCurve = ds.Tables.Add(TABLE_CURVE);
            DataTable tblPoint = ds.Tables.Add(TABLE_POINT);

            foreach (string strColumn in new string[] { "name", "number", "description", "curve_type", "setting_type", "control_type", "min_trip", "adder", "multiplier", "min_response_time" })
                tblCurve.Columns.Add(strColumn, typeof(string));
            foreach (string strColumn in new string[] { "number", "percent_min_trip", "time" })
                tblPoint.Columns.Add(strColumn, typeof(string));

            tblCurve.Rows.Add(_strName, Number.ToString(CultureInfo.InvariantCulture), _strDescription,
                _ctpCurveType.ToString().ToLower(), SettingType.ToString().ToLower(), _typControlType.ToString(),
                FormatNumber(ParseNumber(MinTrip, 30)), FormatNumber(ParseNumber(Adder, 0)),
                FormatNumber(ParseNumber(Multiplier, 1)), FormatNumber(ParseNumber(MinRspTime, 0)));

            foreach (clsCurvePoint pnt in _aryCurvePoints)
                tblPoint.Rows.Add(pnt.Number.ToString(CultureInfo.InvariantCulture), FormatNumber(pnt.PercentMinTrip), FormatNumber(pnt.Time));

            return ds;
        }

        /// <summary>
        /// Generates the 256 table points (percent rising from 100, time in s) from the curve
        /// points and values; null for fewer than two points.
        /// </summary>
        private ArrayList GeneratePoints(bool blnUseCurve, bool blnNewModel)
        {
            ArrayList aryPoints = null;
            double dblMultiplier = 0;

            if (_aryCurvePoints.Count < 2)
                return null;

            dblMultiplier = ParseNumber(Multiplier, 1);
            if (dblMultiplier <= 0)
                dblMultiplier = 1;

            using (clsGrapher objGrapher = new clsGrapher(ref _sfkState))
            {
                aryPoints = objGrapher.GetGrapherPoints(_aryCurvePoints, ParseNumber(MinRspTime, 0), blnUseCurve,
                    dblMultiplier, ParseNumber(Adder, 0), blnNewModel, TABLE_POINTS);
            }

            return aryPoints;
        }

        /// <summary>
        /// Builds the device table from generated points and writes it as an Intel-HEX file in the
        /// temp folder. The points are generated inside the error handling and become LastGeneratedData.
        /// </summary>
        /// <returns>The full path of the file, empty on failure.</returns>
        private string CreateUploadFile(Func<ArrayList> fncPoints, bool blnGround, bool blnNewModel, int intAddress)
        {
            ArrayList aryPoints = null;
            string strPath = string.Empty;
            clsCurveData objData = null;
            byte[] bytTable = null;
            int intRaw = 0;
            int intDivisor = 0;
            int intScaler = 0;

            try
            {
                aryPoints = fncPoints();
                if (aryPoints == null || aryPoints.Count < 2)
                {
                    LogMessage("CreateUploadFile: curve " + _strName + " has fewer than two points");
                    return string.Empty;
                }

                LastGeneratedData = aryPoints;

                ComputeMinTripEncoding(out intRaw, out intDivisor, out intScaler);
                objData = BuildCurveData(aryPoints, intRaw, blnNewModel);

                bytTable = new byte[aryPoints.Count * 4];
                objData.TimeMSData.CopyTo(bytTable, 0);
                objData.TimeLSData.CopyTo(bytTable, aryPoints.Count);
                objData.CurrentMSData.CopyTo(bytTable, aryPoints.Count * 2);
                objData.CurrentLSData.CopyTo(bytTable, aryPoints.Count * 3);

                strPath = Path.Combine(Path.GetTempPath(), "ESetIII_" + (blnGround ? "ground" : "phase") + "_" + Number.ToString(CultureInfo.InvariantCulture) + ".hex");
                WriteHexFile(strPath, intAddress, bytTable);
            }
            catch (Exception ex)
            {
                strPath = string.Empty;
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }

            return strPath;
        }

        /// <summary>
        /// Turns generated points into device integers: Y = time in counts of the model's time
        /// unit, X = current in raw minimum trip units (percent / 100 x raw), both 16 bits, split
        /// into MS and LS bytes.
        /// </summary>
        private clsCurveData BuildCurveData(ArrayList aryPoints, int intRaw, bool blnNewModel)
        {
            clsCurveData objData = new clsCurveData();
            int intCount = aryPoints.Count;
            double dblTimeLsb = blnNewModel ? TIME_LSB_NEW : TIME_LSB_OLD;

            objData.XData = new uint[intCount];
            objData.YData = new uint[intCount];
            objData.TimeMSData = new byte[intCount];
            objData.TimeLSData = new byte[intCount];
            objData.CurrentMSData = new byte[intCount];
            objData.CurrentLSData = new byte[intCount];

            for (int i = 0; i < intCount; i++)
            {
                clsCurvePoint pnt = (clsCurvePoint)aryPoints[i];

                objData.XData[i] = (uint)Math.Min(Math.Max(Math.Round(pnt.PercentMinTrip / 100.0 * intRaw), 0), ushort.MaxValue);
                objData.YData[i] = (uint)Math.Min(Math.Max(Math.Round(pnt.Time / dblTimeLsb), 0), ushort.MaxValue);

                objData.TimeMSData[i] = (byte)(objData.YData[i] >> 8);
                objData.TimeLSData[i] = (byte)(objData.YData[i] & 0xFF);
                objData.CurrentMSData[i] = (byte)(objData.XData[i] >> 8);
                objData.CurrentLSData[i] = (byte)(objData.XData[i] & 0xFF);
            }

            return objData;
        }

        /// <summary>
        /// Finds the raw minimum trip, divisor and scaler (each 1..255) the device reads back as
        /// raw / scaler x divisor, closest to the minimum trip (x 2.2 for fuse curves). Ties go to
        /// the smallest scaler, then the smallest divisor. Relay 300 gives 150, 2, 1.
        /// </summary>
        private void ComputeMinTripEncoding(out int intRaw, out int intDivisor, out int intScaler)
        {
            double dblTarget = ParseNumber(MinTrip, 30) * (_ctpCurveType == CurveTypes.FUSE ? FUSE_MIN_TRIP_FACTOR : 1);
            double dblBest = double.MaxValue;

            intRaw = 1;
            intDivisor = 1;
            intScaler = 1;

            for (int s = 1; s <= 255 && dblBest > 1e-9; s++)
            {
                for (int d = 1; d <= 255 && dblBest > 1e-9; d++)
                {
                    int r = (int)Math.Round(dblTarget * s / d);
                    if (r < 1 || r > 255)
                        continue;

                    double dblError = Math.Abs((double)r * d / s - dblTarget);
                    if (dblError < dblBest)
                    {
                        dblBest = dblError;
                        intRaw = r;
                        intDivisor = d;
                        intScaler = s;
                    }
                }
            }
        }

        /// <summary>
        /// Writes bytes as Intel-HEX type-00 records from an address, then the end-of-file record.
        /// </summary>
        private static void WriteHexFile(string strPath, int intAddress, byte[] bytData)
        {
            StringBuilder sb = new StringBuilder();

            for (int intOffset = 0; intOffset < bytData.Length; intOffset += RECORD_DATA_BYTES)
            {
                int intLength = Math.Min(RECORD_DATA_BYTES, bytData.Length - intOffset);
                int intRecordAddress = intAddress + intOffset;
                byte bytSum = (byte)(intLength + (intRecordAddress >> 8) + (intRecordAddress & 0xFF));

                sb.Append(':').Append(intLength.ToString("X2")).Append(intRecordAddress.ToString("X4")).Append("00");
                for (int i = 0; i < intLength; i++)
                {
                    sb.Append(bytData[intOffset + i].ToString("X2"));
                    bytSum += bytData[intOffset + i];
                }
                sb.Append(((byte)(~bytSum + 1)).ToString("X2")).Append("\r\n");
            }

            sb.Append(":00000001FF\r\n");
            File.WriteAllText(strPath, sb.ToString(), Encoding.ASCII);
        }

        /// <summary>
        /// Parses one Intel-HEX line (":LLAAAATT…CC"); false if it is not a valid record (length,
        /// hex digits or checksum).
        /// </summary>
        private static bool TryParseRecord(string strLine, out int intAddress, out byte bytType, out byte[] bytData)
        {
            byte[] bytRecord = null;
            byte bytSum = 0;

            intAddress = 0;
            bytType = 0;
            bytData = null;

            if (strLine.Length < 11 || strLine[0] != ':' || strLine.Length % 2 == 0)
                return false;

            bytRecord = new byte[(strLine.Length - 1) / 2];
            for (int i = 0; i < bytRecord.Length; i++)
            {
                if (!byte.TryParse(strLine.Substring(1 + i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bytRecord[i]))
                    return false;
                bytSum += bytRecord[i];
            }

            if (bytRecord.Length != 5 + bytRecord[0] || bytSum != 0)
                return false;

            intAddress = (bytRecord[1] << 8) | bytRecord[2];
            bytType = bytRecord[3];
            bytData = new byte[bytRecord[0]];
            Array.Copy(bytRecord, 4, bytData, 0, bytData.Length);
            return true;
        }

        /// <summary>
        /// Reads the type-00 data of an Intel-HEX file, placed by address from 0 (gaps 0xFF),
        /// up to the end-of-file record; null if a line is not a valid record.
        /// </summary>
        private static byte[] ReadHexData(string strPath)
        {
            List<byte> lstData = new List<byte>();
            int intAddress = 0;
            byte bytType = 0;
            byte[] bytData = null;

            foreach (string strRawLine in File.ReadAllLines(strPath))
            {
                string strLine = strRawLine.Trim();
                if (!strLine.StartsWith(":"))
                    continue;
                if (!TryParseRecord(strLine, out intAddress, out bytType, out bytData))
                    return null;
                if (bytType == 0x01)
                    break;
                if (bytType != 0x00)
                    continue;

                while (lstData.Count < intAddress + bytData.Length)
                    lstData.Add(0xFF);
                for (int i = 0; i < bytData.Length; i++)
                    lstData[intAddress + i] = bytData[i];
            }

            return lstData.ToArray();
        }

        /// <summary>
        /// Reads an Intel-HEX file into the phase or ground upload lines ("3A" + record in hex)
        /// and their byte total. Reading stops at the end record; types 00 and 04 are kept.
        /// </summary>
        private bool LoadUploadData(string strFilename, bool blnGround, string strCurveTypeRecord, out bool blnCurveTypeRecFound)
        {
            bool blnRetVal = false;
            List<string> lstLines = blnGround ? _lstGroundUploadData : _lstUploadData;
            int intAddress = 0;
            byte bytType = 0;
            byte[] bytData = null;

            blnCurveTypeRecFound = false;

            try
            {
                lstLines.Clear();

                if (string.IsNullOrEmpty(strFilename) || !File.Exists(strFilename))
                {
                    LogMessage("LoadUploadData: upload file not found: " + strFilename);
                    return false;
                }

                foreach (string strRawLine in File.ReadAllLines(strFilename))
                {
                    string strLine = strRawLine.Trim();
                    if (!strLine.StartsWith(":"))
                        continue;

                    if (!TryParseRecord(strLine, out intAddress, out bytType, out bytData))
                    {
                        lstLines.Clear();
                        LogMessage("LoadUploadData: invalid record in " + strFilename + ": " + strLine);
                        return false;
                    }

                    // The same end rule as the firmware files; the control sends its own end record.
                    if (bytData.Length == 0 && intAddress == 0 && bytType != 0x04)
                        break;
                    if (bytType != 0x00 && bytType != 0x04)
                        continue;

                    if (strCurveTypeRecord != null && strLine.StartsWith(strCurveTypeRecord, StringComparison.OrdinalIgnoreCase))
                        blnCurveTypeRecFound = true;

                    lstLines.Add("3A" + strLine.Substring(1).ToUpperInvariant());
                }

                blnRetVal = true;
            }
            catch (Exception ex)
            {
                lstLines.Clear();
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }

            return blnRetVal;
        }

        /// <summary>
        /// The bytes of upload lines as the controls count them: half the hex length of each.
        /// </summary>
        private static int CountBytes(List<string> lstLines)
        {
            int intTotal = 0;

            foreach (string strLine in lstLines)
                intTotal += strLine.Length / 2;

            return intTotal;
        }

        /// <summary>
        /// Drops both upload line lists.
        /// </summary>
        private void ClearUploadData()
        {
            _lstUploadData = new List<string>();
            _lstGroundUploadData = new List<string>();
        }

        /// <summary>
        /// Builds the export text: a header with the curve values, then one tab-separated row per
        /// generated point (percent, time, current, device X and Y), or per curve point when the
        /// curve has fewer than two points.
        /// </summary>
        private string GetExportText(bool blnIsGround)
        {
            clsExportData objExport = new clsExportData();
            StringBuilder sb = new StringBuilder();
            ArrayList aryPoints = GeneratePoints(true, !IsMviControl());
            double dblMinTrip = ParseNumber(MinTrip, 30);
            int intRaw = 0;
            int intDivisor = 0;
            int intScaler = 0;

            ComputeMinTripEncoding(out intRaw, out intDivisor, out intScaler);
            objExport.MinTrip = MinTrip;
            objExport.Adder = Adder;
            objExport.Multiplier = Multiplier;
            objExport.MinResponseTime = MinRspTime;
            objExport.Divisor = intDivisor.ToString(CultureInfo.InvariantCulture);
            objExport.Scaler = intScaler.ToString(CultureInfo.InvariantCulture);

            if (aryPoints != null)
            {
                clsCurveData objData = BuildCurveData(aryPoints, intRaw, !IsMviControl());
                objExport.ColumnHeaders = new string[] { "% Min Trip", "Time (s)", "Current (A)", "X", "Y" };
                objExport.CurrentData = new string[aryPoints.Count];
                objExport.XData = new string[aryPoints.Count];
                objExport.YData = new string[aryPoints.Count];
                for (int i = 0; i < aryPoints.Count; i++)
                {
                    objExport.CurrentData[i] = FormatNumber(((clsCurvePoint)aryPoints[i]).PercentMinTrip / 100.0 * dblMinTrip, EXPORT_FORMAT);
                    objExport.XData[i] = objData.XData[i].ToString(CultureInfo.InvariantCulture);
                    objExport.YData[i] = objData.YData[i].ToString(CultureInfo.InvariantCulture);
                }
            }
            else
            {
                aryPoints = _aryCurvePoints;
                objExport.ColumnHeaders = new string[] { "% Min Trip", "Time (s)" };
            }

            objExport.MinTripData = new string[aryPoints.Count];
            objExport.TimeData = new string[aryPoints.Count];
            for (int i = 0; i < aryPoints.Count; i++)
            {
                objExport.MinTripData[i] = FormatNumber(((clsCurvePoint)aryPoints[i]).PercentMinTrip, EXPORT_FORMAT);
                objExport.TimeData[i] = FormatNumber(((clsCurvePoint)aryPoints[i]).Time, EXPORT_FORMAT);
            }

            sb.Append(blnIsGround ? "Ground" : "Phase").Append(" curve\t").Append(_strName).Append("\r\n");
            sb.Append("Min Trip\t").Append(objExport.MinTrip).Append("\r\n");
            sb.Append("Adder\t").Append(objExport.Adder).Append("\r\n");
            sb.Append("Multiplier\t").Append(objExport.Multiplier).Append("\r\n");
            sb.Append("Min Response Time\t").Append(objExport.MinResponseTime).Append("\r\n");
            sb.Append("Divisor\t").Append(objExport.Divisor).Append("\r\n");
            sb.Append("Scaler\t").Append(objExport.Scaler).Append("\r\n\r\n");
            sb.Append(string.Join("\t", objExport.ColumnHeaders)).Append("\r\n");

            for (int i = 0; i < objExport.MinTripData.Length; i++)
            {
                sb.Append(objExport.MinTripData[i]).Append('\t').Append(objExport.TimeData[i]);
                if (objExport.CurrentData != null)
                    sb.Append('\t').Append(objExport.CurrentData[i]).Append('\t').Append(objExport.XData[i]).Append('\t').Append(objExport.YData[i]);
                sb.Append("\r\n");
            }

            return sb.ToString();
        }

        /// <summary>
        /// True for the MVI (old model) control types.
        /// </summary>
        private bool IsMviControl()
        {
            return _typControlType == clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI || _typControlType == clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI;
        }

        /// <summary>
        /// The value if it is given (not null or empty), else the current one.
        /// </summary>
        private static string Pick(string strValue, string strCurrent)
        {
            return string.IsNullOrEmpty(strValue) ? strCurrent : strValue;
        }

        /// <summary>
        /// A column of a row as text, or the default when the column is missing or empty.
        /// </summary>
        private static string GetColumn(DataRow row, string strColumn, string strDefault)
        {
            if (!row.Table.Columns.Contains(strColumn) || row.IsNull(strColumn) || row[strColumn].ToString().Trim() == string.Empty)
                return strDefault;

            return row[strColumn].ToString().Trim();
        }

        /// <summary>
        /// Parses a number written invariantly or, failing that, in the current culture; the
        /// default for null or empty text.
        /// </summary>
        private static double ParseNumber(string strValue, double dblDefault)
        {
            double dblValue = 0;

            if (string.IsNullOrEmpty(strValue))
                return dblDefault;
            if (double.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out dblValue))
                return dblValue;

            return double.Parse(strValue, NumberStyles.Float, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Writes a number invariantly, round-trip by default.
        /// </summary>
        private static string FormatNumber(double dblValue, string strFormat = "R")
        {
            return dblValue.ToString(strFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a little-endian float32, rounded to 6 significant digits.
        /// </summary>
        private static double ReadSingle(byte[] bytBlock, int intOffset)
        {
            byte[] bytValue = new byte[4];

            Array.Copy(bytBlock, intOffset, bytValue, 0, 4);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytValue);

            return double.Parse(BitConverter.ToSingle(bytValue, 0).ToString("G6", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
