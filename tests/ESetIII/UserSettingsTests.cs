/*
 * Saves and opens user settings files through clsController against a fresh copy of the shipped
 * settings store in a temporary folder. Each test loads the store, writes or crafts a settings
 * file beside it, then often loads the store again to see which file it remembers. The tests cover
 * a full .st3 round trip and legacy .set files built from fixed eight-character hex segments. They
 * also cover a file that parses but is refused, which the store then stops remembering.
 */
using System;
using System.IO;
using System.Linq;
using ESetIII.Classes;
using ESetIII.Classes.BaseClasses;
using ESetIII.Classes.Exceptions;
using Xunit;

namespace ESetIII.Tests.Model
{
    /// <summary>
    /// User settings files (.st3, legacy .set) opened and saved through clsController and clsUserSettings.
    /// </summary>
    public class UserSettingsTests : TestFiles
    {
        [Fact]
        public void St3SavedIsRememberedAndOpenedAgainWithEveryValue()
        {
            string strStore = CopyShippedStore();
            string strFile = Path.Combine(Path.GetDirectoryName(strStore), "job.st3");
            clsController ctl = SettingsStoreTests.Load(strStore);
            // Every element the file holds, each with a value of its own.
            clsSettings cls = new clsSettings
            {
                ControlType = clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2, MinimumTrip = "250", Adder = "0.5", Multiplier = "1.5", MinimumResponseTime = "0.05",
                InrushMinimumTripMultiplier = "3", InrushActiveTime = "0.2", InstantaneousTrip = "12", OCTimeDelay = "0.1",
                CurveName = "R101", CurveNumber = 2, CurveType = clsBRARIMEXCurveBase.CurveTypes.RELAY,
                GFIMinimumTrip = "5", GFIAdder = "0.25", GFIMultiplier = "2", GFIMinimumResponseTime = "0.03", GFIInrushMinimumTripMultiplier = "4",
                GFIInrushActiveTime = "0.4", GFIInstantaneousTrip = "6", GFITimeDelay = "0.7",
                GFICurveName = "K10", GFICurveNumber = 1, GFICurveType = clsBRARIMEXCurveBase.CurveTypes.FUSE, UploadGroundCurve = true,
            };
            // Puts all 24 fields in a fixed order so one Assert.Equal compares every value at
            // once. A field not listed here would not be checked.
            Func<clsSettings, object[]> values = (s) => new object[]
            {
                s.ControlType, s.MinimumTrip, s.Adder, s.Multiplier, s.MinimumResponseTime, s.InrushMinimumTripMultiplier, s.InrushActiveTime,
                s.InstantaneousTrip, s.OCTimeDelay, s.CurveName, s.CurveNumber, s.CurveType, s.GFIMinimumTrip, s.GFIAdder, s.GFIMultiplier,
                s.GFIMinimumResponseTime, s.GFIInrushMinimumTripMultiplier, s.GFIInrushActiveTime, s.GFIInstantaneousTrip, s.GFITimeDelay,
                s.GFICurveName, s.GFICurveNumber, s.GFICurveType, s.UploadGroundCurve,
            };

            Assert.True(ctl.SaveUserSettings(cls, strFile));

            // A new controller is built from the same store file, so the remembered path must have
            // been written to disk by the save.
            ctl = SettingsStoreTests.Load(strStore);
            Assert.Equal(strFile, ctl.GetUserSettingFile());
            // The parameterless LoadUserSettings opens the remembered file.
            Assert.Equal(values(cls), values(ctl.LoadUserSettings()));
        }

        [Fact]
        public void LegacySetIsOpenedAsThreePhaseV2WithTheModelsCurveNames()
        {
            string strStore = CopyShippedStore();
            string strFile = Path.Combine(Path.GetDirectoryName(strStore), "old.set");
            // Thirty segments, all zero unless set below. BitConverter writes in machine byte
            // order, so on a little-endian machine 100 becomes "64000000".
            string[] arySegments = Enumerable.Repeat("00000000", 30).ToArray();
            Func<byte[], string> hex = (b) => BitConverter.ToString(b).Replace("-", "");
            arySegments[1] = hex(BitConverter.GetBytes(1));        // curve type 1 + 1 = RELAY
            arySegments[2] = hex(BitConverter.GetBytes(100));      // min trip
            arySegments[4] = hex(BitConverter.GetBytes(1.5f));     // multiplier
            arySegments[11] = hex(BitConverter.GetBytes(2));       // curve number
            arySegments[15] = "01000000";                          // upload ground curve
            arySegments[17] = hex(BitConverter.GetBytes(5));       // ground min trip; ground curve type 0 + 1 = FUSE
            arySegments[26] = hex(BitConverter.GetBytes(1));       // ground curve number
            File.WriteAllLines(strFile, new[] { "[CURVES_SETTINGS]", "DATA=" + string.Concat(arySegments) });
            clsController ctl = SettingsStoreTests.Load(strStore);

            clsSettings cls = ctl.LoadUserSettings(strFile);

            // The file sets no control type, yet three-phase V2 is expected. R101 and K10 are the
            // names expected for curve numbers 2 and 1. The multiplier is compared through
            // 1.5f.ToString(), so it follows the current culture.
            Assert.Equal((clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2, "100", 1.5f.ToString(), "R101", clsBRARIMEXCurveBase.CurveTypes.RELAY),
                (cls.ControlType, cls.MinimumTrip, cls.Multiplier, cls.CurveName, cls.CurveType));
            Assert.Equal(("5", "K10", clsBRARIMEXCurveBase.CurveTypes.FUSE, true), (cls.GFIMinimumTrip, cls.GFICurveName, cls.GFICurveType, cls.UploadGroundCurve));
            // A legacy file is not remembered.
            Assert.Equal(string.Empty, ctl.GetUserSettingFile());
        }

        [Fact]
        public void LegacySetWhoseCurveNoModelHasIsSavedAsSt3()
        {
            string strStore = CopyShippedStore();
            string strFile = Path.Combine(Path.GetDirectoryName(strStore), "old.set");
            // Fuse curve number 0, which no curve has.
            File.WriteAllLines(strFile, new[] { "[CURVES_SETTINGS]", "DATA=" + string.Concat(Enumerable.Repeat("00000000", 30)) });
            clsController ctl = SettingsStoreTests.Load(strStore);

            clsSettings cls = ctl.LoadUserSettings(strFile);

            // No curve name is found, yet saving as .st3 still succeeds with a null CurveName.
            Assert.Null(cls.CurveName);
            Assert.True(ctl.SaveUserSettings(cls, Path.ChangeExtension(strFile, ".st3")));
        }

        [Fact]
        public void FileThatIsNoSettingsFileIsRefusedAndForgotten()
        {
            string strStore = CopyShippedStore();
            string strFile = Path.Combine(Path.GetDirectoryName(strStore), "job.st3");
            clsController ctl = SettingsStoreTests.Load(strStore);
            clsSettings cls = ctl.RetrieveUserSetting();
            cls.CurveName = "R101";
            // A valid save first, so the store remembers this path before the file is spoiled.
            Assert.True(ctl.SaveUserSettings(cls, strFile));
            // XML that holds only a control type, which loading by path refuses with
            // InvalidUserSettingsFileException.
            File.WriteAllText(strFile, "<user_settings><control_type>three_phase_v2</control_type></user_settings>");

            Assert.Throws<InvalidUserSettingsFileException>(() => ctl.LoadUserSettings(strFile));

            // The remembered file is refused at the next start and the store forgets it.
            ctl = SettingsStoreTests.Load(strStore);
            // Right after the refusal the store still names the file.
            Assert.Equal(strFile, ctl.GetUserSettingFile());
            // The remembered file is refused again and the parameterless load returns null.
            Assert.Null(ctl.LoadUserSettings());
            // A third controller no longer finds the path, so forgetting it was saved to the store
            // file.
            Assert.Equal(string.Empty, SettingsStoreTests.Load(strStore).GetUserSettingFile());
        }
    }
}
