/*
 * Tests load a settings store through clsController and check what it yields: the model type, the
 * port settings, the curve lists, the default control settings and the combo box lists. Each test
 * goes through Load, which makes a new state object and controller and requires LoadSettings to
 * report OK. Tests that change settings (SetModel, SetPortSettings, SaveCurve, SaveSelectedCurves)
 * then call Load again on the same path, so the second controller sees only what reached the file.
 * One test pairs the clsResources instance with Dispose, and the last strips the user_settings
 * element to get an EXCEPTION status.
 */
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.IO.Ports;
using System.Linq;
using ESetIII.Classes;
using ESetIII.Classes.BaseClasses;
using ESetIII.Classes.Curves;
using Xunit;

namespace ESetIII.Tests.Model
{
    /// <summary>
    /// The shipped settings store read through clsController.LoadSettings, as the main window does at start.
    /// The communications object can't start here (clsLogging reaches Windows Forms); LoadSettings logs that and goes on.
    /// </summary>
    public class SettingsStoreTests : TestFiles
    {
        /// <summary>
        /// Only the custom curve test uses this state, passing it by ref to the curve it builds;
        /// Load makes a separate state for each controller.
        /// </summary>
        private VelriZa.State.clsState _sfkState = new VelriZa.State.clsState();

        /// <summary>
        /// Any store that fails to load stops the calling test here, because the status must be OK.
        /// A second call on the same path gives a controller with no memory of the first.
        /// </summary>
        internal static clsController Load(string strFile)
        {
            VelriZa.State.clsState sfkState = new VelriZa.State.clsState();
            clsController ctl = new clsController(ref sfkState);
            Assert.Equal(clsDefinitions.SettingsStatus.OK, ctl.LoadSettings(strFile));
            return ctl;
        }

        [Fact]
        public void ShippedStoreGivesEveryModelItsCurvesDefaultsAndLists()
        {
            clsController ctl = Load(CopyShippedStore());

            // The tuple compares below check all the values in one assertion, so a failure shows
            // every field at once.
            Assert.Equal(clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2, ctl.GetModelType());
            clsPortSettings pts = ctl.GetPortSettings();
            Assert.Equal(("COM1", 9600, 8, StopBits.One, Parity.None), (pts.Port, pts.BaudRate, pts.DataBits, pts.StopBits, pts.Parity));

            // Three phase V2: fuse and relay curves for phase and for ground, the relay block's curve number for both.
            foreach (clsControlSetting.SettingTypes typ in new[] { clsControlSetting.SettingTypes.PHASE, clsControlSetting.SettingTypes.GROUND })
            {
                var curves = ctl.GetCurves(typ);
                Assert.Equal(2, curves.Count);
                // Index 1 holds the relay curve. Its number 2 is expected for both phase and
                // ground and matches the RELAY default's CurveNumber asserted after the loop.
                var relay = (clsBRARIMEXCurveBase)curves[1];
                Assert.Equal(("R101", 2, clsBRARIMEXCurveBase.CurveTypes.RELAY, "R101.crv", true), (relay.Name, relay.Number, relay.CurveType, relay.Filename, relay.Selected));
            }
            clsControlSettings cs = ctl.GetControlDefaultSettings(clsBRARIMEXCurveBase.CurveTypes.RELAY);
            Assert.Equal((2, "100", "1", "2.5", "0.00"), (cs.CurveNumber, cs.MinTrip.Default, cs.GFIMinTrip.Default, cs.Multiplier.Maximum, cs.GFITimeDelay.Format));
            Assert.Equal(1, ctl.GetControlDefaultSettings(clsBRARIMEXCurveBase.CurveTypes.FUSE).CurveNumber);
            // CUSTOM and DISABLED must carry the same GFI multiplier tooltip text.
            foreach (var typ in new[] { clsBRARIMEXCurveBase.CurveTypes.CUSTOM, clsBRARIMEXCurveBase.CurveTypes.DISABLED })
                Assert.Equal("Input = Factor, Range (0.1 to 2.5), Default = 1.0", ctl.GetControlDefaultSettings(typ).GFIMultiplier.ToolTip);

            // Every control type has its model, each with a curve list.
            foreach (clsBRARIMEXBase.ControlTypes typ in new[] { clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI, clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2, clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V3, clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3, clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI })
            {
                // SetModel switches the controller's current model. THREE_PHASE_V3 is asked for
                // PHASE curves and every other model for ALL.
                ctl.SetModel(typ);
                Assert.NotNull(ctl.GetModel());
                Assert.NotEmpty(ctl.GetCurves(typ == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3 ? clsControlSetting.SettingTypes.PHASE : clsControlSetting.SettingTypes.ALL));
            }

            // MVI: the defaults are values of the lists the window fills its combo boxes with.
            cs = ctl.GetControlDefaultSettings(clsBRARIMEXCurveBase.CurveTypes.NONE);
            // The loop leaves THREE_PHASE_MVI as the current model, the last one in the array, so
            // these NONE defaults come from that model and have curve number 0.
            Assert.Equal(0, cs.CurveNumber);
            (clsController.DataTypes typ, string strDefault)[] lists =
            {
                (clsController.DataTypes.TYPE_MIN_TRIP_FUSE, cs.MinTrip.Default), (clsController.DataTypes.TYPE_MIN_TRIP_RELAY, cs.MinTrip.Default),
                (clsController.DataTypes.TYPE_MIN_TRIP_CUSTOM, cs.MinTrip.Default), (clsController.DataTypes.TYPE_IR_MIN_TRIP, cs.InrushMinTripMultiplier.Default),
                (clsController.DataTypes.TYPE_IR_ACTIVE_TIME, cs.InrushActiveTime.Default), (clsController.DataTypes.TYPE_OC_TIME_DELAY, cs.OCTimeDelay.Default),
                (clsController.DataTypes.TYPE_GFI_MIN_TRIP, cs.GFIMinTrip.Default), (clsController.DataTypes.TYPE_GFI_TIME_DELAY, cs.GFITimeDelay.Default),
            };
            // Each list must have three rows, and its first row's value must equal the default it
            // is paired with. The three minimum trip lists are all checked against the one MinTrip
            // default.
            foreach (var (typ, strDefault) in lists)
            {
                clsComboBoxData cbd = ctl.GetDisplayData(typ);
                Assert.Equal(3, cbd.DisplayData.Rows.Count);
                Assert.Equal(strDefault, cbd.DisplayData.Rows[0][clsDefinitions.COL_VALUE].ToString());
            }
            // The display column holds the shown text, while the value column compared above holds
            // the bare value.
            Assert.Equal("10 A", ctl.GetDisplayData(clsController.DataTypes.TYPE_MIN_TRIP_RELAY).DisplayData.Rows[0][clsDefinitions.COL_DSPLY]);
            // The MVI model has no Taiwan 125E list, and asking for one gives null rather than an
            // empty list.
            Assert.Null(ctl.GetDisplayData(clsController.DataTypes.TYPE_MIN_TRIP_TAIWAN_125E));
        }

        [Fact]
        public void StoreWrittenBackIsReadAgainWithTheNewTypeAndPort()
        {
            string strFile = CopyShippedStore();
            clsController ctl = Load(strFile);
            ctl.SetModel(clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2);
            // Nothing is saved explicitly: the reload below only passes if SetModel and
            // SetPortSettings write to the file themselves.
            ctl.SetPortSettings(new clsPortSettings { Port = "COM7", BaudRate = 19200, DataBits = 7, StopBits = StopBits.Two, Parity = Parity.Even });

            ctl = Load(strFile);
            Assert.Equal(clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2, ctl.GetModelType());
            clsPortSettings pts = ctl.GetPortSettings();
            // COM7 is not present, so COM1 is used; the rest comes back as stored.
            Assert.Equal(("COM1", 19200, 7, StopBits.Two, Parity.Even), (pts.Port, pts.BaudRate, pts.DataBits, pts.StopBits, pts.Parity));
            // SINGLE_PHASE_V2 lists two curves under ALL.
            Assert.Equal(2, ctl.GetCurves(clsControlSetting.SettingTypes.ALL).Count);
            Assert.Equal(3, ctl.GetDisplayData(clsController.DataTypes.TYPE_GFI_TIME_DELAY).DisplayData.Rows.Count);
            // After a reload the model can still be switched to another type.
            ctl.SetModel(clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V3);
            Assert.NotNull(ctl.GetModel());
        }

        [Fact]
        public void NewCustomCurveGetsTheNextNumberItsFileAndIsListedForPhaseAndGround()
        {
            string strStore = CopyShippedStore();
            clsController ctl = Load(strStore);
            // As the main window hands it over from the curve editor.
            var curve = new clsBRARIMEXCustomCurve(ref _sfkState) { ControlType = ctl.GetModelType(), SettingType = clsControlSetting.SettingTypes.PHASE, Name = "New Curve", Filename = "New Curve.crv", CurveType = clsBRARIMEXCurveBase.CurveTypes.CUSTOM, Selected = true, MinTrip = "120" };
            // The second point, 900 percent at 0.25, is read back from the file after the reload.
            curve.CurvePoints = new ArrayList { new clsCurvePoint { Number = 1, PercentMinTrip = 100, Time = 10 }, new clsCurvePoint { Number = 2, PercentMinTrip = 900, Time = 0.25 } };
            // The expected path is built from the customCurvesDirectory app setting and a Model II
            // folder. After saving, the test checks only that a file exists there.
            string strFile = Made(ConfigurationManager.AppSettings["customCurvesDirectory"] + "\\Model II\\New Curve.crv");

            Assert.True(ctl.SaveCurve(curve));

            Assert.True(File.Exists(strFile));
            ctl = Load(strStore);
            foreach (clsControlSetting.SettingTypes typ in new[] { clsControlSetting.SettingTypes.PHASE, clsControlSetting.SettingTypes.GROUND })
            {
                var listed = ctl.GetCurves(typ).Cast<clsBRARIMEXCurveBase>().Single(c => c.Name == "New Curve");
                // Fuse and relay already hold numbers 1 and 2, so the new curve gets 3. It was
                // saved as PHASE but is listed under both types, with SettingType set to the type
                // it is listed under.
                Assert.Equal((3, clsBRARIMEXCurveBase.CurveTypes.CUSTOM, typ), (listed.Number, listed.CurveType, listed.SettingType));
                // LoadCurveData reads the curve's own file, so MinTrip and the points come from
                // disk rather than from the store.
                Assert.True(listed.LoadCurveData());
                Assert.Equal(("120", 900, 0.25), (listed.MinTrip, ((clsCurvePoint)listed.CurvePoints[1]).PercentMinTrip, ((clsCurvePoint)listed.CurvePoints[1]).Time));
            }
        }

        [Fact]
        public void CurveSwitchedOffIsReadBackAsNotSelectedForItsModelOnly()
        {
            string strStore = CopyShippedStore();
            clsController ctl = Load(strStore);
            ArrayList aryCurves = ctl.GetCurves(clsControlSetting.SettingTypes.PHASE);
            ((clsBRARIMEXCurveBase)aryCurves[1]).Selected = false;

            // The whole list is handed back, with the relay's Selected flag now cleared.
            ctl.SaveSelectedCurves(aryCurves);

            ctl = Load(strStore);
            var relay = (clsBRARIMEXCurveBase)ctl.GetCurves(clsControlSetting.SettingTypes.PHASE)[1];
            Assert.Equal(("R101", false), (relay.Name, relay.Selected));
            // The V3 model lists a relay curve of the same name; its tick is its own.
            ctl.SetModel(clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3);
            relay = (clsBRARIMEXCurveBase)ctl.GetCurves(clsControlSetting.SettingTypes.PHASE)[1];
            Assert.Equal(("R101", true), (relay.Name, relay.Selected));
        }

        [Fact]
        public void ResourcesReleasedWithTheControllerAreHadAgain()
        {
            VelriZa.State.clsState sfkState = new VelriZa.State.clsState();
            clsResources res = clsResources.Instance(ref sfkState);
            clsController ctl = Load(CopyShippedStore());
            // SetResources takes the instance by ref, so the controller holds the same object that
            // was fetched above.
            ctl.SetResources(ref res);

            ctl.Dispose();

            clsResources resAgain = clsResources.Instance(ref sfkState);
            Assert.NotNull(resAgain);
            // After Dispose, Instance makes a new object rather than handing back the released
            // one.
            Assert.NotSame(res, resAgain);
        }

        [Fact]
        public void StoreWithoutUserSettingsIsReported()
        {
            string strFile = CopyShippedStore();
            // Replace removes the element only where the text matches exactly. If the store's text
            // differed, nothing would be removed and the status would not be EXCEPTION.
            File.WriteAllText(strFile, File.ReadAllText(strFile).Replace("<user_settings name=\"\" />", ""));
            VelriZa.State.clsState sfkState = new VelriZa.State.clsState();

            // LoadSettings reports the failure as a status value instead of throwing, so the call
            // is asserted directly.
            Assert.Equal(clsDefinitions.SettingsStatus.EXCEPTION, new clsController(ref sfkState).LoadSettings(strFile));
        }
    }
}
