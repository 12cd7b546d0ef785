/*
 * Pushes a chosen control type into the main form and shows the user settings for that type. The
 * form also tracks unsaved changes and maps between curve numbers, curve names and drop-down
 * indexes. ChangeControlType tells the controller which model to use, sets the menu checks and
 * settings mode, and loads the stored settings. It then fills in curve names and calls
 * DisplaySettings, which writes the values into either selector objects or text boxes, depending
 * on the control family. The form fields _typCurrent, _smdCurrentMode, _clsSettings and _aryCurves
 * carry state between these methods. Each method logs any exception, passes it to the shared error
 * handler and returns its default value instead of rethrowing.
 */
using Gauges;
using Microsoft.VisualBasic.FileIO;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using ESetIII;
using ESetIII.Classes;

namespace ESetIII {
    public partial class frmMain : Window, Interfaces.IView {
        #region Change Control Type
        /// <summary>
        /// Switches the form to a new control type. Menu checks, settings mode, loaded settings and
        /// layout are updated in a fixed order, and any failure goes to the error handler.
        /// </summary>
        private void ChangeControlType(Classes.BaseClasses.clsBRARIMEXBase.ControlTypes typNew) {
            try {
                // Stays true for the whole switch and is cleared in the finally block, even after
                // an exception. Code elsewhere in the form can use it to tell a programmatic load
                // from a user edit.
                _blnUserSettingsLoading = true;
                _typCurrent = typNew;
                // The controller gets the new model before RetrieveUserSetting runs, so the
                // settings read further down belong to the new control type.
                _Controller.SetModel(typNew);
                // All five control-type menu items are cleared first, so that only the one set in
                // the switch ends up checked.
                mniSinglePhase.IsChecked = false;
                mniThreePhase.IsChecked = false;
                mniSinglePhaseV2.IsChecked = false;
                mniThreePhaseV2.IsChecked = false;
                mniThreePhaseV3.IsChecked = false;
                // Single-phase types and the three-phase MVI edit all settings in one mode (ALL).
                // Three-phase V2 and V3 keep separate phase and ground settings and always open on
                // the phase curve, with the Phase TCC button pressed.
                switch (typNew) {
                    case Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI:
                        mniSinglePhase.IsChecked = true;
                        _smdCurrentMode = SettingsMode.ALL;
                        break;
                    case Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI:
                        mniThreePhase.IsChecked = true;
                        _smdCurrentMode = SettingsMode.ALL;
                        break;
                    case Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2:
                        mniSinglePhaseV2.IsChecked = true;
                        _smdCurrentMode = SettingsMode.ALL;
                        break;
                    case Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2:
                        mniThreePhaseV2.IsChecked = true;
                        _smdCurrentMode = SettingsMode.PHASE;
                        btnPhaseTCC.IsChecked = true;
                        btnGroundTCC.IsChecked = false;
                        break;
                    case Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3:
                        mniThreePhaseV3.IsChecked = true;
                        _smdCurrentMode = SettingsMode.PHASE;
                        btnPhaseTCC.IsChecked = true;
                        btnGroundTCC.IsChecked = false;
                        break;
                    case Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.UNKNOWN:
                        // UNKNOWN and any other value throw. The catch below reports the error, so
                        // the remaining steps do not run for that call.
                        throw new Exception("ChangeControlType: Unknown Control type");
                    default:
                        throw new Exception("ChangeControlType: Invalid Control type");
                }
                // The stored settings hold only curve numbers. Names are looked up here from the
                // controller's curve list for the matching mode.
                _clsSettings = _Controller.RetrieveUserSetting();
                // Single-phase types resolve one curve name from the ALL list. Every other type
                // resolves the phase curve from the PHASE list and the ground curve from the
                // GROUND list.
                if (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI || _typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2 || _typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V3) {
                    _clsSettings.CurveName = DetermineCurveName(_clsSettings.CurveNumber, SettingsMode.ALL);
                } else {
                    _clsSettings.CurveName = DetermineCurveName(_clsSettings.CurveNumber, SettingsMode.PHASE);
                    _clsSettings.GFICurveName = DetermineCurveName(_clsSettings.GFICurveNumber, SettingsMode.GROUND);
                }
                // Layout is built before UpdateForm and DisplaySettings so that the controls they
                // fill are already in place for this control type.
                HandleLayout();
                UpdateForm(true);
                DisplaySettings();
                // The form's model reference is refreshed last, after the controller has been
                // switched and the display filled.
                _Model = _Controller.GetModel();
            }
            catch (Exception e) {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, e, string.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, e, "");
            }
            finally {
                _blnUserSettingsLoading = false;
            }
        }
        #endregion

        #region CheckDirty
        /// <summary>
        /// Asks whether unsaved changes should be kept and returns true when the caller may go on.
        /// It returns false when the user cancels the save dialog or an exception occurs. When
        /// there are no changes, it returns true without asking.
        /// </summary>
        private bool CheckDirty(bool blnClearSettingFile) {
            bool blnRetVal = false;
            try {
                if (_blnIsDirty) {
                    // Yes means save first. No means discard the changes, and in that case the
                    // caller's flag decides whether the controller also forgets the current
                    // settings file.
                    if (MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:SystemSettingConfirmation"), _clsResources.FindResourceString("MessageBoxTitle:SystemSettingConfirmation"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
                        // With no settings file loaded there is no target path yet, so a save
                        // dialog asks for a .st3 file name. With a file loaded, the settings are
                        // saved to it directly.
                        if (!_blnSettingsLoaded) {
                            SaveFileDialog sfdDialog = new SaveFileDialog();
                            sfdDialog.Title = "Save settings to file";
                            sfdDialog.DefaultExt = ".st3";
                            sfdDialog.Filter = "ESetIII settings (.st3)|*.st3";
                            // ShowDialog returns a nullable bool, so the save runs only on an
                            // explicit true. On cancel blnRetVal stays false and the dirty state
                            // is kept.
                            if (sfdDialog.ShowDialog() == true) {
                                _Controller.SaveUserSettings(BuildSettings(), sfdDialog.FileName);
                                ClearDirty();
                                // The title shows the shortened path of the file the controller
                                // now holds.
                                Title = "ESetIII" + " - " + ShortenPath(_Controller.GetUserSettingFile());
                                blnRetVal = true;
                            }
                            sfdDialog = null;
                        }
                        else {
                            // This overload takes no file name, so the controller saves to the
                            // settings file it already tracks.
                            _Controller.SaveUserSettings(BuildSettings());
                            ClearDirty();
                            Title = "ESetIII" + " - " + ShortenPath(_Controller.GetUserSettingFile());
                            blnRetVal = true;
                        }
                    }
                    else {
                        // When changes are discarded, the title goes back to the bare program name
                        // and the dirty flag is cleared directly, without calling ClearDirty.
                        if (blnClearSettingFile) {
                            _Controller.ClearUserSettingFile();
                        }
                        Title = "ESetIII";
                        _blnIsDirty = false;
                        blnRetVal = true;
                    }
                }
                else {
                    blnRetVal = true;
                }
            }
            catch (Exception e) {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, e, string.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, e, "");
            }
            return blnRetVal;
        }
        #endregion

        #region ClearDirty
        /// <summary>
        /// Clears the unsaved-changes flag and removes the change marker from the window title.
        /// </summary>
        private void ClearDirty() {
            try {
                _blnIsDirty = false;
                // The last two characters are removed, so a title such as "ESetIII - a.st3 *"
                // becomes "ESetIII - a.st3". A title without the trailing asterisk is left
                // unchanged.
                if (Title.EndsWith("*")) {
                    Title = Title.Substring(0, Title.Length - 2);
                }
            }
            catch (Exception e) {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, e, string.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, e, "");
            }
        }
        #endregion

        #region DetermineCurveIndex
        /// <summary>
        /// Finds the dropdown index of the curve with the number
        /// passed into this method.
        /// </summary>
        /// <param name="intCurveNumber"></param>
        /// <returns></returns>
        private int DetermineCurveIndex(int intCurveNumber) {
            // Returns -1 when no combo entry matches, even after the refill below. It also returns
            // -1 when an exception is caught.
            int intRetVal = -1;
            string strCurve = string.Empty;
            try {
                // A curve number of zero or less selects the first drop-down entry (index 0)
                // without searching.
                if (intCurveNumber > 0) {
                    for (int i = 0; i < _aryCurves.Count; i++) {
                        // The first curve in _aryCurves with this number is marked Selected, and
                        // its name is then used to find the matching combo entry by text.
                        if (((Classes.BaseClasses.clsBRARIMEXCurveBase)_aryCurves[i]).Number == intCurveNumber) {
                            strCurve = ((Classes.BaseClasses.clsBRARIMEXCurveBase)_aryCurves[i]).Name;
                            ((Classes.BaseClasses.clsBRARIMEXCurveBase)_aryCurves[i]).Selected = true;
                            break;
                        }
                    }
                    for (int i = 0; i < cboCurve.Items.Count; i++) {
                        if (cboCurve.Items[i].ToString() == strCurve) {
                            intRetVal = i;
                            break;
                        }
                    }
                    // new curve from control.  need to save.
                    if (intRetVal < 0) {
                        // A curve number read from a control may be missing from the drop-down.
                        // The user is told, the curve list (with the new Selected mark) is saved
                        // through the controller, the combo is refilled, and the search runs once
                        // more.
                        MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:ControlCurveAdded"), _clsResources.FindResourceString("MessageBoxTitle:SystemMessage"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        _Controller.SaveSelectedCurves(_aryCurves);
                        FillCurves();
                        for (int i = 0; i < cboCurve.Items.Count; i++) {
                            if (cboCurve.Items[i].ToString() == strCurve) {
                                intRetVal = i;
                                break;
                            }
                        }
                    }
                }
                else {
                    intRetVal = 0;
                }
            }
            catch (Exception e) {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, e, string.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, e, "");
            }
            return intRetVal;
        }
        #endregion

        #region DetermineCurveName
        /// <summary>
        /// Looks up the name of a curve by its number in the controller's curve list for the given
        /// mode. PHASE and GROUND select their own lists, and any other mode falls through to the
        /// GROUND list.
        /// </summary>
        private string DetermineCurveName(int intCurveNumber, SettingsMode mode) {
            string strRetVal = string.Empty;
            ArrayList aryCurves = null;
            try {
                if (mode == SettingsMode.ALL) {
                    aryCurves = _Controller.GetCurves(Classes.BaseClasses.clsControlSetting.SettingTypes.ALL);
                }
                else if (mode == SettingsMode.PHASE) {
                    aryCurves = _Controller.GetCurves(Classes.BaseClasses.clsControlSetting.SettingTypes.PHASE);
                }
                else {
                    aryCurves = _Controller.GetCurves(Classes.BaseClasses.clsControlSetting.SettingTypes.GROUND);
                }
                // The first curve with a matching number wins. When none matches, or when an
                // exception is caught, the result is an empty string.
                for (int i = 0; i < aryCurves.Count; i++) {
                    if (((Classes.BaseClasses.clsBRARIMEXCurveBase)aryCurves[i]).Number == intCurveNumber) {
                        strRetVal = ((Classes.BaseClasses.clsBRARIMEXCurveBase)aryCurves[i]).Name;
                        break;
                    }
                }
            }
            catch (Exception e) {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, e, string.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, e, "");
            }
            finally {
                // The list returned by GetCurves is emptied once the name has been read. This runs
                // on both the success and the error path.
                if (aryCurves != null) {
                    aryCurves.Clear();
                    aryCurves = null;
                }
            }
            return strRetVal;
        }
        #endregion

        #region DetermineCurveNumber
        /// <summary>
        /// Returns the actual TCC curve number based on the selected
        /// entry in the drop down.
        /// </summary>
        /// <returns></returns>
        private int DetermineCurveNumber() {
            // Maps the text of the selected drop-down entry back to a curve number by comparing it
            // with the names in _aryCurves. The first name that matches gives the number.
            int intRetVal = -1;
            try {
                // Returns -1 when no name matches. If nothing is selected, SelectedItem.ToString
                // throws, and the catch returns -1 as well.
                foreach (Classes.BaseClasses.clsBRARIMEXCurveBase crvTemp in _aryCurves) {
                    if (crvTemp.Name == cboCurve.SelectedItem.ToString()) {
                        intRetVal = crvTemp.Number;
                        break;
                    }
                }
            }
            catch (Exception e) {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, e, string.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, e, "");
            }
            return intRetVal;
        }
        #endregion

        #region DetermineEditCurveFormStyle
        /// <summary>
        /// Returns CURRENT when any V2 or V3 control type is checked in the menu, and NONE for the
        /// MVI types.
        /// </summary>
        private frmEditCurve.STYLE DetermineEditCurveFormStyle() {
            frmEditCurve.STYLE styRetVal = frmEditCurve.STYLE.NONE;
            try {
                if (mniSinglePhaseV2.IsChecked) {
                    styRetVal = frmEditCurve.STYLE.CURRENT;
                }
                else if (mniThreePhaseV2.IsChecked) {
                    styRetVal = frmEditCurve.STYLE.CURRENT;
                }
                else if (mniThreePhaseV3.IsChecked) {
                    styRetVal = frmEditCurve.STYLE.CURRENT;
                }
            }
            catch (Exception e) {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, e, string.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, e, "");
            }
            return styRetVal;
        }
        #endregion

        #region DetermineMinTripDataType
        /// <summary>
        /// Maps the curve-type radio buttons to the data type used to fill the minimum trip list.
        /// </summary>
        private Classes.clsController.DataTypes DetermineMinTripDataType() {
            Classes.clsController.DataTypes typRetVal = Classes.clsController.DataTypes.TYPE_NONE;
            try {
                // IsChecked is a nullable bool, so it is compared with true. Disabled, or no
                // button checked, gives TYPE_NONE.
                if (optFuse.IsChecked == true) {
                    typRetVal = Classes.clsController.DataTypes.TYPE_MIN_TRIP_FUSE;
                }
                else if (optRelay.IsChecked == true) {
                    typRetVal = Classes.clsController.DataTypes.TYPE_MIN_TRIP_RELAY;
                }
                else if (optCustom.IsChecked == true) {
                    typRetVal = Classes.clsController.DataTypes.TYPE_MIN_TRIP_CUSTOM;
                }
            }
            catch (Exception e) {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, e, string.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, e, "");
            }
            return typRetVal;
        }
        #endregion

        #region DetermineSelectedCurveType
        /// <summary>
        /// Reads the curve type from the radio buttons, checked in the order fuse, relay, custom,
        /// disabled. If none is checked, the result is NONE.
        /// </summary>
        private Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes DetermineSelectedCurveType() {
            Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes typRetVal = Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.NONE;
            try {
                if (optFuse.IsChecked == true) {
                    typRetVal = Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.FUSE;
                }
                else if (optRelay.IsChecked == true) {
                    typRetVal = Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.RELAY;
                }
                else if (optCustom.IsChecked == true) {
                    typRetVal = Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.CUSTOM;
                }
                else if (optDisabled.IsChecked == true) {
                    typRetVal = Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.DISABLED;
                }
            }
            catch (Exception e) {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, e, string.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, e, "");
            }
            return typRetVal;
        }
        #endregion

        #region DetermineSettingType
        /// <summary>
        /// Picks which settings list applies to the current control type. Single-phase MVI,
        /// three-phase MVI and single-phase V2 always use ALL.
        /// </summary>
        private Classes.BaseClasses.clsControlSetting.SettingTypes DetermineSettingType() {
            Classes.BaseClasses.clsControlSetting.SettingTypes setRetVal = Classes.BaseClasses.clsControlSetting.SettingTypes.NONE;
            try {
                switch (_typCurrent) {
                    case Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI:
                        setRetVal = Classes.BaseClasses.clsControlSetting.SettingTypes.ALL;
                        break;
                    case Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI:
                        setRetVal = Classes.BaseClasses.clsControlSetting.SettingTypes.ALL;
                        break;
                    case Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2:
                        setRetVal = Classes.BaseClasses.clsControlSetting.SettingTypes.ALL;
                        break;
                    case Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2:
                    case Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3:
                        // For three-phase V2 and V3 the Ground TCC button decides between ground
                        // and phase settings. Any control type not listed returns NONE.
                        if (btnGroundTCC.IsChecked == true) {
                            setRetVal = Classes.BaseClasses.clsControlSetting.SettingTypes.GROUND;
                        }
                        else {
                            setRetVal = Classes.BaseClasses.clsControlSetting.SettingTypes.PHASE;
                        }
                        break;
                }
            }
            catch (Exception e) {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, e, string.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, e, "");
            }
            return setRetVal;
        }
        #endregion

        #region DisplaySettings
        /// <summary>
        /// Writes _clsSettings into the controls for the control type stored in those settings. MVI
        /// types set indexes on selector objects. V2 and V3 types parse the stored strings and
        /// write formatted text into text boxes.
        /// </summary>
        public void DisplaySettings() {
            try {
                switch (_clsSettings.ControlType) {
                    case Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI:
                        SetSelectedCurveType(_clsSettings.CurveType);
                        // The minimum trip selector is set only for fuse or relay curves, because
                        // custom and disabled curves have no entry in that list. The curve type
                        // has to be applied first, so this check reads the radio buttons it just
                        // set.
                        if (DetermineSelectedCurveType() == Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.FUSE || DetermineSelectedCurveType() == Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.RELAY) {
                            _clsMinTrip.SetSelectedIndex(_clsSettings.MinimumTrip);
                        }
                        _clsIRMinTrip.SetSelectedIndex(_clsSettings.InrushMinimumTripMultiplier);
                        _clsIRActiveTime.SetSelectedIndex(_clsSettings.InrushActiveTime);
                        _clsOCTimeDelay.SetSelectedIndex(_clsSettings.OCTimeDelay);
                        // The combo index is resolved from the curve number, which can add a
                        // missing curve to the list. The controller then receives the settings
                        // together with the curve name.
                        cboCurve.SelectedIndex = DetermineCurveIndex(_clsSettings.CurveNumber);
                        _Controller.SetLegacyValues(_clsSettings, _clsSettings.CurveName);
                        break;
                    case Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI:
                        SetSelectedCurveType(_clsSettings.CurveType);
                        if (DetermineSelectedCurveType() == Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.FUSE || DetermineSelectedCurveType() == Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.RELAY) {
                            _clsMinTrip.SetSelectedIndex(_clsSettings.MinimumTrip);
                        }
                        _clsIRMinTrip.SetSelectedIndex(_clsSettings.InrushMinimumTripMultiplier);
                        _clsIRActiveTime.SetSelectedIndex(_clsSettings.InrushActiveTime);
                        _clsGFIMinTrip.SetSelectedIndex(_clsSettings.GFIMinimumTrip);
                        _clsGFITimeDelay.SetSelectedIndex(_clsSettings.GFITimeDelay);
                        _clsOCTimeDelay.SetSelectedIndex(_clsSettings.OCTimeDelay);
                        cboCurve.SelectedIndex = DetermineCurveIndex(_clsSettings.CurveNumber);
                        _Controller.SetLegacyValues(_clsSettings, _clsSettings.CurveName);
                        break;
                    case Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2:
                        SetSelectedCurveType(_clsSettings.CurveType);
                        // Stored values are parsed with the invariant culture and then formatted
                        // with each field's format and the form's display culture. This lets the
                        // same stored string show the decimal separator of the user's locale.
                        txtMinTrip.Text = int.Parse(_clsSettings.MinimumTrip, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(_setControlDefaultSettings.MinTrip.Format, _cicCultureInfo);
                        txtAdder.Text = double.Parse(_clsSettings.Adder, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(_setControlDefaultSettings.Adder.Format, _cicCultureInfo);
                        txtMultiplier.Text = double.Parse(_clsSettings.Multiplier, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(_setControlDefaultSettings.Multiplier.Format, _cicCultureInfo);
                        txtMinResponseTime.Text = double.Parse(_clsSettings.MinimumResponseTime, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(_setControlDefaultSettings.MinResponseTime.Format, _cicCultureInfo);
                        txtInrushMinTripMultiplier.Text = int.Parse(_clsSettings.InrushMinimumTripMultiplier, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(_setControlDefaultSettings.InrushMinTripMultiplier.Format, _cicCultureInfo);
                        txtInrushActiveTime.Text = double.Parse(_clsSettings.InrushActiveTime, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(_setControlDefaultSettings.InrushActiveTime.Format, _cicCultureInfo);
                        // An instantaneous trip of "0", or the disabled text in any letter case,
                        // is shown as the localized disabled text instead of a number.
                        if (_clsSettings.InstantaneousTrip.ToLower() != _clsResources.FindResourceString("Constant:Disabled").ToLower() && _clsSettings.InstantaneousTrip != "0") {
                            txtInstantaneousTrip.Text = int.Parse(_clsSettings.InstantaneousTrip, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(_setControlDefaultSettings.InstantTrip.Format, _cicCultureInfo);
                        }
                        else {
                            txtInstantaneousTrip.Text = _clsResources.FindResourceString("Constant:Disabled");
                        }
                        txtTimeDelay.Text = double.Parse(_clsSettings.OCTimeDelay, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(_setControlDefaultSettings.OCTimeDelay.Format, _cicCultureInfo);
                        // Each text box is then passed to the form's lost-focus handler with null
                        // event args, as if the user had just left the field.
                        cboCurve.SelectedIndex = DetermineCurveIndex(_clsSettings.CurveNumber);
                        TextBox_LostFocus(txtMinTrip, null);
                        TextBox_LostFocus(txtAdder, null);
                        TextBox_LostFocus(txtMultiplier, null);
                        TextBox_LostFocus(txtMinResponseTime, null);
                        TextBox_LostFocus(txtInrushMinTripMultiplier, null);
                        TextBox_LostFocus(txtInrushActiveTime, null);
                        TextBox_LostFocus(txtInstantaneousTrip, null);
                        TextBox_LostFocus(txtTimeDelay, null);
                        break;
                    case Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2:
                    case Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3:
                        // In phase mode the boxes show the phase fields. Otherwise they show the
                        // GFI (ground) fields, using the ground formats and the ground curve
                        // number.
                        if (_smdCurrentMode == SettingsMode.PHASE) {
                            SetSelectedCurveType(_clsSettings.CurveType);
                            txtMinTrip.Text = int.Parse(_clsSettings.MinimumTrip, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(_setControlDefaultSettings.MinTrip.Format, _cicCultureInfo);
                            txtAdder.Text = double.Parse(_clsSettings.Adder, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(_setControlDefaultSettings.Adder.Format, _cicCultureInfo);
                            txtMultiplier.Text = double.Parse(_clsSettings.Multiplier, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(_setControlDefaultSettings.Multiplier.Format, _cicCultureInfo);
                            txtMinResponseTime.Text = double.Parse(_clsSettings.MinimumResponseTime, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(_setControlDefaultSettings.MinResponseTime.Format, _cicCultureInfo);
                            txtInrushMinTripMultiplier.Text = int.Parse(_clsSettings.InrushMinimumTripMultiplier, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(_setControlDefaultSettings.InrushMinTripMultiplier.Format, _cicCultureInfo);
                            txtInrushActiveTime.Text = double.Parse(_clsSettings.InrushActiveTime, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(_setControlDefaultSettings.InrushActiveTime.Format, _cicCultureInfo);
                            if (_clsSettings.InstantaneousTrip.ToLower() != _clsResources.FindResourceString("Constant:Disabled").ToLower() && _clsSettings.InstantaneousTrip != "0") {
                                txtInstantaneousTrip.Text = int.Parse(_clsSettings.InstantaneousTrip, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(_setControlDefaultSettings.InstantTrip.Format, _cicCultureInfo);
                            }
                            else {
                                txtInstantaneousTrip.Text = _clsResources.FindResourceString("Constant:Disabled");
                            }
                            txtTimeDelay.Text = double.Parse(_clsSettings.OCTimeDelay, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(_setControlDefaultSettings.OCTimeDelay.Format, _cicCultureInfo);
                            // The block check box is the inverse of UploadGroundCurve, so a ground
                            // curve that is being uploaded shows as not blocked.
                            chkBlockGroundCurve.IsChecked = !_clsSettings.UploadGroundCurve;
                            cboCurve.SelectedIndex = DetermineCurveIndex(_clsSettings.CurveNumber);
                        }
                        else {
                            SetSelectedCurveType(_clsSettings.GFICurveType);
                            txtMinTrip.Text = int.Parse(_clsSettings.GFIMinimumTrip, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(_setControlDefaultSettings.GFIMinTrip.Format, _cicCultureInfo);
                            txtAdder.Text = double.Parse(_clsSettings.GFIAdder, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(_setControlDefaultSettings.GFIAdder.Format, _cicCultureInfo);
                            txtMultiplier.Text = double.Parse(_clsSettings.GFIMultiplier, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(_setControlDefaultSettings.GFIMultiplier.Format, _cicCultureInfo);
                            txtMinResponseTime.Text = double.Parse(_clsSettings.GFIMinimumResponseTime, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(_setControlDefaultSettings.GFIMinResponseTime.Format, _cicCultureInfo);
                            txtInrushMinTripMultiplier.Text = int.Parse(_clsSettings.GFIInrushMinimumTripMultiplier, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(_setControlDefaultSettings.GFIInrushMinTripMultiplier.Format, _cicCultureInfo);
                            txtInrushActiveTime.Text = double.Parse(_clsSettings.GFIInrushActiveTime, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(_setControlDefaultSettings.GFIInrushActiveTime.Format, _cicCultureInfo);
                            if (_clsSettings.GFIInstantaneousTrip.ToLower() != _clsResources.FindResourceString("Constant:Disabled").ToLower() && _clsSettings.GFIInstantaneousTrip != "0") {
                                txtInstantaneousTrip.Text = int.Parse(_clsSettings.GFIInstantaneousTrip, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(_setControlDefaultSettings.GFIInstantTrip.Format, _cicCultureInfo);
                            }
                            else {
                                txtInstantaneousTrip.Text = _clsResources.FindResourceString("Constant:Disabled");
                            }
                            txtTimeDelay.Text = double.Parse(_clsSettings.GFITimeDelay, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(_setControlDefaultSettings.GFITimeDelay.Format, _cicCultureInfo);
                            chkBlockGroundCurve.IsChecked = !_clsSettings.UploadGroundCurve;
                            cboCurve.SelectedIndex = DetermineCurveIndex(_clsSettings.GFICurveNumber);
                        }
                        // The Ground TCC button turns red when the ground curve is not uploaded,
                        // whichever mode is shown.
                        if (_clsSettings.UploadGroundCurve) {
                            btnGroundTCC.Foreground = Brushes.Black;
                        }
                        else {
                            btnGroundTCC.Foreground = Brushes.Red;
                        }
                        // After the menu check is set from the settings, the menu click handler is
                        // called directly so the form applies the reverse-fault state.
                        mniCom_ReverseFaultIndication.IsChecked = _clsSettings.ReverseFaultData;
                        MenuItem_Click(mniCom_ReverseFaultIndication, null);
                        TextBox_LostFocus(txtMinTrip, null);
                        TextBox_LostFocus(txtAdder, null);
                        TextBox_LostFocus(txtMultiplier, null);
                        TextBox_LostFocus(txtMinResponseTime, null);
                        TextBox_LostFocus(txtInrushMinTripMultiplier, null);
                        TextBox_LostFocus(txtInrushActiveTime, null);
                        TextBox_LostFocus(txtInstantaneousTrip, null);
                        TextBox_LostFocus(txtTimeDelay, null);
                        // Tooltips are set only for three-phase V3, after the text boxes have been
                        // filled.
                        if (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3) {
                            SetToolTips();
                        }
                        break;
                    case Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.UNKNOWN:
                        // The messages name LoadUserSettings, and the catch below logs them and
                        // passes them to the error handler.
                        throw new Exception("LoadUserSettings: Unknown Control type");
                    default:
                        throw new Exception("LoadUserSettings: Invalid Control type");
                }
            }
            catch (Exception e) {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, e, string.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, e, "");
            }
        }
        #endregion
    }
}
