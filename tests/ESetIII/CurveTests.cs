/*
 * Checks the custom curve class through the files it writes and reads back. Each test builds a
 * curve from a table of percent-of-minimum-trip and time pairs, and then applies settings with
 * SetValues. It then has the curve write an upload file, registered through Made so the base class
 * deletes it after the test, and loads that file with LoadCurveHEXUploadData. The tests then check
 * the hex lines, byte totals and setting values the curve gives. The order matters: settings
 * first, then the file, then the load, before the line getters return anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ESetIII.Classes;
using ESetIII.Classes.BaseClasses;
using ESetIII.Classes.Curves;
using Xunit;

namespace ESetIII.Tests.Curves
{
    public class CurveTests : TestFiles
    {
        /// <summary>
        /// Passed by ref to every curve this test class builds, so all curves in one test share
        /// this one state object.
        /// </summary>
        private VelriZa.State.clsState _sfkState = new VelriZa.State.clsState();

        /// <summary>
        /// Eleven points, percent of minimum trip rising from 100 to 2000 against time falling from
        /// 100 to 0.1. The upload test's arithmetic starts from the first pair, 100 s at 100 %.
        /// </summary>
        private static readonly double[,] R101 = { { 100, 100 }, { 150, 30 }, { 200, 12 }, { 300, 5 }, { 400, 3 }, { 500, 2 }, { 600, 1.5 }, { 800, 0.8 }, { 1000, 0.5 }, { 1500, 0.2 }, { 2000, 0.1 } };

        /// <summary>
        /// Number is fixed at 5, which the GetValues test expects back as CurveNumber. Points are
        /// numbered from 1 in table order, and every curve is a three-phase V2 control.
        /// </summary>
        private clsBRARIMEXCustomCurve NewCurve(string strName, clsBRARIMEXCurveBase.CurveTypes typ, double[,] pts, clsControlSetting.SettingTypes set = clsControlSetting.SettingTypes.ALL)
        {
            var curve = new clsBRARIMEXCustomCurve(ref _sfkState) { Name = strName, Number = 5, CurveType = typ, SettingType = set, ControlType = clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2 };
            var ary = new ArrayList();
            for (int i = 0; i < pts.GetLength(0); i++)
                ary.Add(new clsCurvePoint { Number = i + 1, PercentMinTrip = pts[i, 0], Time = pts[i, 1] });
            curve.CurvePoints = ary;
            return curve;
        }

        /// <summary>
        /// Calls the getter with 0, 1, 2 and so on until it returns the empty string, so the getter
        /// must give "" past its last line. Each line is fetched twice, once for the check and once
        /// to store it.
        /// </summary>
        private static List<string> Lines(Func<int, string> get)
        {
            var lst = new List<string>();
            for (int i = 0; get(i) != ""; i++)
                lst.Add(get(i));
            return lst;
        }

        /// <summary>
        /// Reads two hex digits per byte. An odd trailing digit is dropped because Length / 2
        /// truncates, so "3A0" gives a single byte.
        /// </summary>
        private static byte[] Bytes(string strLine) =>
            Enumerable.Range(0, strLine.Length / 2).Select(i => byte.Parse(strLine.Substring(i * 2, 2), NumberStyles.HexNumber)).ToArray();

        [Fact]
        public void PhaseCurve_UploadLinesAreCheckedRecordsThatAddUpToTotalAndHoldTheCurvesTimes()
        {
            var curve = NewCurve("R101", clsBRARIMEXCurveBase.CurveTypes.RELAY, R101);
            curve.SetValues(new clsSettings { MinimumTrip = "100", Adder = "0", Multiplier = "2", MinimumResponseTime = "0" });
            // The load must succeed here, or the getters below would have no lines to return.
            Assert.True(curve.LoadCurveHEXUploadData(Made(curve.CreateUploadCurveFile(true))));

            var lines = Lines(curve.GetUploadCurveData);
            Assert.NotEmpty(lines);
            Assert.All(lines, l => Assert.StartsWith("3A", l));
            Assert.All(lines, l => Assert.True(l.Length / 2 <= 64));
            // Ignoring the first byte, each line's bytes must add up to a multiple of 256. A line
            // whose other bytes sum to 512 passes, but one summing to 513 fails.
            Assert.All(lines, l => Assert.Equal(0, Bytes(l).Skip(1).Sum(b => b) % 256));
            // TotalCurveBytes must equal the bytes over all lines, counted as two hex characters
            // per byte.
            Assert.Equal(lines.Sum(l => l.Length / 2), curve.TotalCurveBytes);
            Assert.Equal("", curve.GetUploadCurveData(-1));
            // The first point, 100 s at 100 %, times the multiplier: 200 s in 16 ms counts, MS byte in
            // the first 256-byte block, LS byte in the second (16 data bytes a line).
            Assert.Equal(Math.Round(200 / 0.016), Bytes(lines[0])[5] * 256 + Bytes(lines[16])[5]);
        }

        /// <summary>
        /// Relay case: raw 150 / scaler 1 * divisor 2 gives back 300. Fuse case: 201 / 5 * 11 is
        /// 442.2, and 442.2 / 2.2 gives 201.
        /// </summary>
        [Theory]
        [InlineData(clsBRARIMEXCurveBase.CurveTypes.RELAY, "300", 150, 2, 1)]
        [InlineData(clsBRARIMEXCurveBase.CurveTypes.FUSE, "201", 201, 11, 5)]
        public void GetValues_WritesRawMinTripDivisorAndScalerTheControlReadsBack(clsBRARIMEXCurveBase.CurveTypes typ, string strMinTrip, int intRaw, int intDivisor, int intScaler)
        {
            var curve = NewCurve("Curve", typ, R101);
            var settings = new clsSettings { MinimumTrip = strMinTrip, Adder = "0", Multiplier = "1", MinimumResponseTime = "0" };
            curve.SetValues(settings);
            // The upload file is made between SetValues and GetValues, so GetValues runs after the
            // curve has generated its data.
            Made(curve.CreateUploadCurveFile(true));
            curve.GetValues(ref settings);

            Assert.Equal((5, intRaw.ToString(), intDivisor.ToString(), intScaler.ToString()), (settings.CurveNumber, settings.MinimumTrip, settings.Divisor, settings.Scaler));
            // The controls read the minimum trip back as raw / scaler * divisor (/ 2.2 for fuses).
            double dblBack = (double)intRaw / intScaler * intDivisor;
            // The 0.00001 is added before truncating so that a quotient a hair under 201 in
            // floating point still truncates to 201, not 200.
            Assert.Equal(double.Parse(strMinTrip), typ == clsBRARIMEXCurveBase.CurveTypes.FUSE ? Math.Truncate(dblBack / 2.2 + 0.00001) : dblBack);
        }

        [Fact]
        public void GetLegacyValues_GivesTheEditorsCultureValuesInvariantly()
        {
            CultureInfo cicCulture = CultureInfo.CurrentCulture;
            var curve = NewCurve("Edited", clsBRARIMEXCurveBase.CurveTypes.CUSTOM, R101);
            try
            {
                // Spanish formatting writes 0.5 as "0,5", so the Adder string set next carries a
                // comma. GetLegacyValues must still give "0.5". The culture is restored in finally
                // even when the assertion fails.
                CultureInfo.CurrentCulture = new CultureInfo("es");
                curve.Adder = 0.5.ToString();
                Assert.Equal("0.5", curve.GetLegacyValues().Adder);
            }
            finally
            {
                CultureInfo.CurrentCulture = cicCulture;
            }
        }

        [Fact]
        public void GroundCurve_IsBuiltOnThePhaseCurvesTimes()
        {
            var phase = NewCurve("R101", clsBRARIMEXCurveBase.CurveTypes.RELAY, R101, clsControlSetting.SettingTypes.PHASE);
            var ground = NewCurve("R101", clsBRARIMEXCurveBase.CurveTypes.RELAY, R101, clsControlSetting.SettingTypes.GROUND);
            var settings = new clsSettings { MinimumTrip = "100", Adder = "0", Multiplier = "1", MinimumResponseTime = "0", GFIMinimumTrip = "20", GFIAdder = "0", GFIMultiplier = "2", GFIMinimumResponseTime = "0" };
            phase.SetValues(settings);
            Assert.True(phase.LoadCurveHEXUploadData(Made(phase.CreateUploadCurveFile(true))));
            ground.SetValues(settings);

            // The ground curve takes the phase curve's generated data before its own file is made,
            // which is why the phase file is loaded first.
            ground.LastGeneratedData = phase.LastGeneratedData;
            // The first argument works out to 2.
            Assert.True(ground.LoadGroundCurveHEXUploadData(Made(ground.CreateUploadGrndCurveFileOCTime(0.1 * 20, 10000, 2, 0, true))));
            ground.GetValues(ref settings);

            Assert.Equal("20", settings.GFIMinimumTrip);
            var phaseLines = Lines(phase.GetUploadCurveData);
            var groundLines = Lines(ground.GetUploadGroundCurveData);
            // The ground upload has exactly as many bytes as the phase upload.
            Assert.Equal(phaseLines.Sum(l => l.Length / 2), ground.TotalGroundCurveBytes);
            // The time table (first half of the data) is the phase curve's.
            Func<string, string> data = l => l.Substring(10, l.Length - 12);
            Assert.Equal(phaseLines.Take(32).Select(data), groundLines.Take(32).Select(data));
        }

        [Fact]
        public void ExportToExcel_WritesValuesAndOneRowPerGeneratedPoint()
        {
            // The folder path ends with a separator because the file path at the read below is
            // built by plain concatenation.
            string strDirectory = Made(Path.Combine(Path.GetTempPath(), "esetiii-" + Guid.NewGuid().ToString("N"))) + Path.DirectorySeparatorChar;
            var curve = NewCurve("R101", clsBRARIMEXCurveBase.CurveTypes.RELAY, R101);
            curve.MinTrip = "50";

            curve.ExportToExcel(strDirectory, "R101.xls", false);

            string[] lines = File.ReadAllLines(strDirectory + "R101.xls");
            Assert.Contains("Min Trip\t50", lines);
            int intHeader = Array.IndexOf(lines, "% Min Trip\tTime (s)\tCurrent (A)\tX\tY");
            // Exactly 256 rows follow the header, whatever the number of table points.
            Assert.Equal(256, lines.Length - intHeader - 1);
            // The first row is 100 % at 100 s, and 100 % of a minimum trip of 50 gives a current
            // of 50.
            Assert.StartsWith("100\t100\t50\t", lines[intHeader + 1]);
        }

        [Fact]
        public void LoadCurveData_MissingFileGivesFalseAndKeepsTheCurve()
        {
            var curve = NewCurve("Not There", clsBRARIMEXCurveBase.CurveTypes.CUSTOM, R101);
            curve.Filename = "Not There.crv";

            // A failed load leaves all 11 points built in NewCurve in place.
            Assert.False(curve.LoadCurveData());
            Assert.Equal(11, curve.CurvePoints.Count);
        }

        [Fact]
        public void CreateUploadCurveFile_FewerThanTwoPointsGivesNoFileAndNoLines()
        {
            // A single point is too few, so no file is written.
            var curve = NewCurve("One", clsBRARIMEXCurveBase.CurveTypes.RELAY, new double[,] { { 100, 1 } });

            string strFile = curve.CreateUploadCurveFile(true);

            Assert.Equal("", strFile);
            // Loading the empty file name fails, and no lines or byte total are left behind.
            Assert.False(curve.LoadCurveHEXUploadData(strFile));
            Assert.Equal(("", 0), (curve.GetUploadCurveData(0), curve.TotalCurveBytes));
        }

        [Fact]
        public void CreateUploadCurveFile_UnreadableValueGivesNoFile()
        {
            var curve = NewCurve("R101", clsBRARIMEXCurveBase.CurveTypes.RELAY, R101);
            // A multiplier that is not a number stops the file being made, and the result is "".
            curve.Multiplier = "abc";

            Assert.Equal("", curve.CreateUploadCurveFile(true));
        }

        [Theory]
        [InlineData("", true)]
        [InlineData(":02000000123400\r\n:00000001FF", false)]
        public void LoadCurveHEXUploadData_EmptyFileGivesNoLinesAndBadChecksumFails(string strContent, bool blnResult)
        {
            // Made registers the temporary file for deletion. Both contents expect no lines and a
            // zero total afterwards, but only the second makes the load return false.
            string strFile = Made(Path.GetTempFileName());
            File.WriteAllText(strFile, strContent);
            var curve = NewCurve("R101", clsBRARIMEXCurveBase.CurveTypes.RELAY, R101);

            Assert.Equal(blnResult, curve.LoadCurveHEXUploadData(strFile));
            Assert.Equal(("", 0), (curve.GetUploadCurveData(0), curve.TotalCurveBytes));
        }
    }
}
