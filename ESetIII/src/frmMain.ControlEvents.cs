/*
 * Routes the main window's menu, radio-button, check-box and combo-box events by the sender's Name
 * through one switch per handler. In each switch an unknown name throws into that handler's own
 * catch, where the exception is written to the event log and handed to the error handler. Menu
 * clicks toggle the reverse-fault display or switch the control type after saving and storing the
 * current settings. Radio buttons set the ground curve type and, for the two MVI control types,
 * rebuild the min-trip data, while the block-ground-curve check box disables or re-enables the
 * curve editing controls as one group. Combo selections mark the form dirty. The flags
 * _blnControlTypeChanging, _blnDataLoading and _blnResettingCheckbox, and the NewData flag on each
 * data object, keep changes made by the code itself from counting as user edits.
 */
using ESetIII.Classes;
using ESetIII.Classes.BaseClasses;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.Windows.Threading;

namespace ESetIII
{
    /// <summary> Interaction logic for frmMain.xaml </summary>
    public partial class frmMain : Window, Interfaces.IView
    {
        #region Event Handlers
        #region Control Event Handlers
        #region Help
        /// <summary>
        /// Handles every menu item wired to it, telling them apart only by the sender's Name. A
        /// sender that is not a MenuItem fails the cast inside the try, so it is logged and handled
        /// like an unknown name rather than escaping to WPF.
        /// </summary>
        protected void MenuItem_Click(object sender, EventArgs e)
        {
            // The logging instance is fetched before the try, so a failure here is not caught by
            // this method's catch.
            var sfkState = Classes.clsLogging.Instance(ref _sfkState);
            try
            {
                // The five control-type cases share one pattern. They close the drop-down, raise
                // _blnControlTypeChanging, and act only when the click left their item checked;
                // otherwise they check it again.
                switch (((MenuItem)sender).Name)
                {
                    case "mniCom_ReverseFaultIndication":
                        {
                            // The loop runs over a one-element array, so its body runs exactly
                            // once, for mniCom_ReverseFaultIndication.
                            foreach (MenuItem objItem in new MenuItem[] { mniCom_ReverseFaultIndication })
                            {
                                // IsChecked is a nullable bool, so comparing with true treats null
                                // the same as unchecked and hides the label.
                                if (objItem.IsChecked == true)
                                {
                                    // Show the reverse fault label
                                    lblReverseFaultIndicator.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    // Hide the reverse fault label
                                    lblReverseFaultIndicator.Visibility = Visibility.Hidden;
                                }
                                // Save the current user setting for reverse fault data
                                _clsSettings.ReverseFaultData = mniCom_ReverseFaultIndication.IsChecked;
                            }
                            // Set the reverse fault in the filter.
                            _Controller.SetReverseFault(_clsSettings.ReverseFaultData);
                            // The filter is given the saved setting rather than the menu state
                            // directly, so both always carry the same value after this case.
                            break;
                        }
                    case "mniHelp_Link":
                        {
                            // UseShellExecute is required so that the address is opened by the
                            // shell's default handler instead of being run as an executable.
                            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://www.product-site.example") { UseShellExecute = true });
                            break;
                        }
                    // From here on, a click on an already-checked control-type item unchecks it.
                    // The else branch re-checks it, so the menu always shows the type in use and
                    // no change is made.
                    case "mniSinglePhase":
                        {
                            // Fix to solve toolkit issue
                            btnControlTypes.IsOpen = false;
                            // Indicates a control type is changing
                            _blnControlTypeChanging = true;
                            // The order matters: SaveCurrentSettings gathers the form values into
                            // _clsSettings, StoreUserSettings hands them to the controller, and
                            // only then does ChangeControlType take over the form, so the settings
                            // of the type being left are kept.
                            if (mniSinglePhase.IsChecked == true)
                            {
                                // Change control type 
                                sfkState.LogMessage("frmMain - MenuItem_Click: Changing control type to " + Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI.ToString() + " ... ");
                                // Save current settings
                                SaveCurrentSettings();
                                // Store our settings
                                _Controller.StoreUserSettings(_clsSettings);
                                // Change the control type
                                ChangeControlType(Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI);
                                // Set our state 
                                sfkState.LogMessage("frmMain - MenuItem_Click: Control type has been changed");
                            }
                            else
                            {
                                // Do not allow uncheck of this menu item that has been checked
                                mniSinglePhase.IsChecked = true;
                            }
                            // After break, control still passes through finally, which lowers
                            // _blnControlTypeChanging again.
                            break;
                        }
                    // Same steps as the single-phase MVI case, with THREE_PHASE_MVI as the target
                    // type.
                    case "mniThreePhase":
                        {
                            // Fix to solve toolkit issue
                            btnControlTypes.IsOpen = false;
                            // Indicates a control type is changing
                            _blnControlTypeChanging = true;
                            // Reached with IsChecked true only when the user picked this item. A
                            // click on the already-checked item lands in the else branch instead.
                            if (mniThreePhase.IsChecked == true)
                            {
                                // Change control type 
                                sfkState.LogMessage("frmMain - MenuItem_Click: Changing control type to " + Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI.ToString() + " ... ");
                                // Save current settings
                                SaveCurrentSettings();
                                // Store our settings
                                _Controller.StoreUserSettings(_clsSettings);
                                // Change the control type
                                ChangeControlType(Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI);
                                // Set our state 
                                sfkState.LogMessage("frmMain - MenuItem_Click: Control type has been changed");
                            }
                            else
                            {
                                // Do not allow uncheck of this menu item that has been checked
                                mniThreePhase.IsChecked = true;
                            }
                            break;
                        }
                    // Same steps as the MVI cases, targeting SINGLE_PHASE_V2.
                    case "mniSinglePhaseV2":
                        {
                            // Fix to solve toolkit issue
                            btnControlTypes.IsOpen = false;
                            // Indicates a control type is changing
                            _blnControlTypeChanging = true;
                            // SaveCurrentSettings must run before ChangeControlType here as well;
                            // if the order were swapped, the form would already show the new
                            // type's values when saving.
                            if (mniSinglePhaseV2.IsChecked == true)
                            {
                                // Change control type 
                                sfkState.LogMessage("frmMain - MenuItem_Click: Changing control type to " + Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2.ToString() + " ... ");
                                // Save current settings
                                SaveCurrentSettings();
                                // Store our settings
                                _Controller.StoreUserSettings(_clsSettings);
                                // Change the control type
                                ChangeControlType(Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2);
                                // Set our state 
                                sfkState.LogMessage("frmMain - MenuItem_Click: Control type has been changed");
                            }
                            else
                            {
                                // Do not allow uncheck of this menu item that has been checked
                                mniSinglePhaseV2.IsChecked = true;
                            }
                            break;
                        }
                    // Same steps as the other control-type cases, targeting THREE_PHASE_V2.
                    case "mniThreePhaseV2":
                        {
                            // Fix to solve toolkit issue
                            btnControlTypes.IsOpen = false;
                            // Indicates a control type is changing
                            _blnControlTypeChanging = true;
                            // The else branch re-checks the item without logging or saving, so
                            // re-clicking the current type has no effect beyond closing the
                            // drop-down.
                            if (mniThreePhaseV2.IsChecked == true)
                            {
                                // Change control type 
                                sfkState.LogMessage("frmMain - MenuItem_Click: Changing control type to " + Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2.ToString() + " ... ");
                                // Save current settings
                                SaveCurrentSettings();
                                // Store our settings
                                _Controller.StoreUserSettings(_clsSettings);
                                // Change the control type
                                ChangeControlType(Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2);
                                // Set our state 
                                sfkState.LogMessage("frmMain - MenuItem_Click: Control type has been changed");
                            }
                            else
                            {
                                // Do not allow uncheck of this menu item that has been checked
                                mniThreePhaseV2.IsChecked = true;
                            }
                            break;
                        }
                    // Same steps as the other control-type cases, targeting THREE_PHASE_V3.
                    case "mniThreePhaseV3":
                        {
                            // Fix to solve toolkit issue
                            btnControlTypes.IsOpen = false;
                            // Indicates a control type is changing
                            _blnControlTypeChanging = true;
                            // Both log messages bracket ChangeControlType. If it throws, only the
                            // first one appears and the catch below records the error.
                            if (mniThreePhaseV3.IsChecked == true)
                            {
                                // Change control type 
                                sfkState.LogMessage("frmMain - MenuItem_Click: Changing control type to " + Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3.ToString() + " ... ");
                                // Save current settings
                                SaveCurrentSettings();
                                // Store our settings
                                _Controller.StoreUserSettings(_clsSettings);
                                // Change the control type
                                ChangeControlType(Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3);
                                // Set our state 
                                sfkState.LogMessage("frmMain - MenuItem_Click: Control type has been changed");
                            }
                            else
                            {
                                // Do not allow uncheck of this menu item that has been checked
                                mniThreePhaseV3.IsChecked = true;
                            }
                            break;
                        }
                    // Any menu item wired to this handler without a matching case ends up here.
                    default:
                        {
                            // The exception is caught a few lines below in this same method, so an
                            // unknown name is reported through the error handler and not rethrown.
                            throw (new Exception("MenuItem_Click: Invalid Menu Item Name"));
                        }
                }
            }
            catch (Exception ex)
            {
                // Errors are first written to the event log, then passed to the general error
                // handler, with the shared _sfkState passed by reference to both.
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
            finally
            {
                // Cleared on every exit path, including a thrown exception and the unknown-name
                // case, so the flag never outlives this call.
                _blnControlTypeChanging = false;
            }
        }
        #endregion
        #region RadioButton Control
        /// <summary>
        /// Sets _typCurve from whichever curve-type radio button was checked, adjusts the min-trip
        /// controls for the MVI control types, refreshes the form and marks it dirty.
        /// </summary>
        protected void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // As in MenuItem_Click, the logging instance is obtained outside the try.
            var sfkState = Classes.clsLogging.Instance(ref _sfkState);
            try
            {
                // Each case assigns _typCurve first, because UpdateForm(true) below runs after it
                // and the min-trip data choice comes after that.
                switch (((RadioButton)sender).Name)
                {
                    // Fuse and relay show the min-trip label and combo; custom hides them;
                    // disabled leaves them as they are.
                    case "optFuse":
                        {
                            // Fuse 
                            _typCurve = Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.FUSE;
                            sfkState.LogMessage("frmMain - RadioButton_Checked: Changing curve type to " + Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.FUSE.ToString() + " ... ");
                            // The min-trip controls are touched only when _typCurrent is
                            // SINGLE_PHASE_MVI or THREE_PHASE_MVI; for the V2 and V3 types this
                            // case only sets the curve, updates the form and marks dirty.
                            if (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI || _typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI)
                            {
                                lblMinTrip.Visibility = Visibility.Visible;
                                cboMinTrip.Visibility = Visibility.Visible;
                            }
                            // UpdateForm runs between the visibility change and the data reload,
                            // so it sees the new curve type but the previous min-trip data.
                            UpdateForm(true);
                            // _blnDataLoading is raised before the combo is rebound, so selection
                            // changes raised by the rebinding are not counted as edits in
                            // ComboBox_SelectionChanged. The finally below lowers the flag again.
                            if (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI || _typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI)
                            {
                                // Fill the _clsMinTrip cbo data 
                                _blnDataLoading = true;
                                // The previous data object is disposed before its reference is
                                // replaced. The null check covers the first call, when nothing has
                                // been loaded yet.
                                if (_clsMinTrip != null) _clsMinTrip.Dispose();
                                // DetermineMinTripDataType picks which min-trip data set the
                                // controller returns for the current state.
                                _clsMinTrip = _Controller.GetDisplayData(DetermineMinTripDataType());
                                spMinTrip.DataContext = clsMinTrip;
                            }
                            sfkState.LogMessage("frmMain - RadioButton_Checked: Curve type change complete ");
                            // The form is marked dirty explicitly, because the selection changes
                            // during loading were held back by _blnDataLoading.
                            MarkDirty();
                            break;
                        }
                    // Same steps as the fuse case, with RELAY as the curve type; the min-trip
                    // controls are shown.
                    case "optRelay":
                        {
                            // Relay 
                            _typCurve = Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.RELAY;
                            sfkState.LogMessage("frmMain - RadioButton_Checked: Changing curve type to " + Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.RELAY.ToString() + " ... ");
                            // As with fuse, the min-trip combo only exists for the two MVI control
                            // types.
                            if (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI || _typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI)
                            {
                                lblMinTrip.Visibility = Visibility.Visible;
                                cboMinTrip.Visibility = Visibility.Visible;
                            }
                            UpdateForm(true);
                            if (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI || _typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI)
                            {
                                // Fill the _clsMinTrip cbo data
                                _blnDataLoading = true;
                                if (_clsMinTrip != null) _clsMinTrip.Dispose();
                                _clsMinTrip = _Controller.GetDisplayData(DetermineMinTripDataType());
                                spMinTrip.DataContext = clsMinTrip;
                            }
                            sfkState.LogMessage("frmMain - RadioButton_Checked: Curve type change complete ");
                            MarkDirty();
                            break;
                        }
                    // Same steps as fuse and relay, except that the min-trip label and combo are
                    // hidden for the MVI types. Their data is still reloaded.
                    case "optCustom":
                        {
                            // Custom 
                            _typCurve = Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.CUSTOM;
                            sfkState.LogMessage("frmMain - RadioButton_Checked: Changing curve type to " + Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.CUSTOM.ToString() + " ... ");
                            // Hiding rather than collapsing keeps the space the controls occupy in
                            // the layout.
                            if (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI || _typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI)
                            {
                                lblMinTrip.Visibility = Visibility.Hidden;
                                cboMinTrip.Visibility = Visibility.Hidden;
                            }
                            UpdateForm(true);
                            if (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI || _typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI)
                            {
                                // Fill the _clsMinTrip cbo data
                                _blnDataLoading = true;
                                if (_clsMinTrip != null) _clsMinTrip.Dispose();
                                _clsMinTrip = _Controller.GetDisplayData(DetermineMinTripDataType());
                                spMinTrip.DataContext = clsMinTrip;
                            }
                            sfkState.LogMessage("frmMain - RadioButton_Checked: Curve type change complete ");
                            MarkDirty();
                            break;
                        }
                    // Unlike the other cases, there is no min-trip handling. Instead the ground
                    // curve is excluded from upload and its button turns red.
                    case "optDisabled":
                        {
                            // Disabled 
                            _typCurve = Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.DISABLED;
                            sfkState.LogMessage("frmMain - RadioButton_Checked: Changing curve type to " + Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.DISABLED.ToString() + " ... ");
                            UpdateForm(true);
                            // With the curve type DISABLED, CheckBox_Unchecked also refuses to
                            // lift the ground-curve block, because it tests _clsSettings.CurveType
                            // against DISABLED.
                            _clsSettings.UploadGroundCurve = false;
                            // Red is the same marker CheckBox_Checked applies when the ground
                            // curve is blocked.
                            btnGroundTCC.Foreground = Brushes.Red;
                            sfkState.LogMessage("frmMain - RadioButton_Checked: Curve type change complete ");
                            MarkDirty();
                            break;
                        }
                    default:
                        {
                            // Reported through this method's own catch like any other failure.
                            throw (new Exception("RadioButton_Checked: Invalid RadioButton Name"));
                        }
                }
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
            finally
            {
                // Cleared on every exit, even for cases that never set it, such as optDisabled.
                _blnDataLoading = false;
            }
        }
        #endregion
        #region CheckBox Control
        /// <summary> Check Box Checked </summary>
        protected void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Only the block-ground-curve check box is handled; any other sender name throws into
            // the catch below.
            try
            {
                switch (((CheckBox)sender).Name)
                {
                    case "chkBlockGroundCurve":
                        {
                            // Block Ground Curve
                            if (btnGroundTCC.IsChecked == true)
                            {
                                // _blnResettingCheckbox is set by CheckBox_Unchecked just before
                                // it re-checks the box in code. The Checked event that follows
                                // lands here, skips the disabling and MarkDirty, and clears the
                                // flag.
                                if (!_blnResettingCheckbox)
                                {
                                    // The controls are already disabled from the original block,
                                    // so only a user-made check runs this list.
                                    btnGroundTCC.Foreground = Brushes.Red;
                                    optFuse.IsEnabled = false;
                                    optRelay.IsEnabled = false;
                                    optCustom.IsEnabled = false;
                                    cboCurve.IsEnabled = false;
                                    // These two flags gate the new-curve and edit-curve actions;
                                    // both are turned off while the curve is blocked.
                                    _blnNewCurveCanExecute = false;
                                    _blnEditCurveCanExecute = false;
                                    spnMinTrip.IsEnabled = false;
                                    txtMinTrip.IsEnabled = false;
                                    spnAdder.IsEnabled = false;
                                    txtAdder.IsEnabled = false;
                                    spnMultiplier.IsEnabled = false;
                                    txtMultiplier.IsEnabled = false;
                                    spnMinResponseTime.IsEnabled = false;
                                    txtMinResponseTime.IsEnabled = false;
                                    spnMinTripMultiplier.IsEnabled = false;
                                    txtInrushMinTripMultiplier.IsEnabled = false;
                                    spnInrushActiveTime.IsEnabled = false;
                                    txtInrushActiveTime.IsEnabled = false;
                                    spnInstantaneousTrip.IsEnabled = false;
                                    txtInstantaneousTrip.IsEnabled = false;
                                    spnTimeDelay.IsEnabled = false;
                                    txtTimeDelay.IsEnabled = false;
                                    // While _blnHandleThreePhaseV2Controls is true, the controls
                                    // are still disabled but the form is not marked dirty.
                                    if (!_blnHandleThreePhaseV2Controls)
                                    {
                                        MarkDirty();
                                    }
                                }
                                else
                                {
                                    // Consumes the one-shot reset flag, so the next user check is
                                    // handled normally.
                                    _blnResettingCheckbox = false;
                                }
                            }
                            break;
                        }
                    default:
                        {
                            throw (new Exception("CheckBox_Checked: Invalid CheckBox Name"));
                        }
                }
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }
        #endregion
        #region CheckBox Control
        /// <summary> Check Box Unchecked </summary>
        protected void CheckBox_Unchecked(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // Lifting the block is conditional. When it is refused, the box is checked again in
            // code and CheckBox_Checked sees _blnResettingCheckbox, so nothing is disabled twice
            // or marked dirty.
            try
            {
                // As in CheckBox_Checked, only chkBlockGroundCurve is expected.
                switch (((CheckBox)sender).Name)
                {
                    case "chkBlockGroundCurve":
                        {
                            // Block Ground Curve
                            if (btnGroundTCC.IsChecked == true)
                            {
                                // The block may only be lifted while the ground curve type is not
                                // DISABLED and no device operation is under way (STATE_NONE); any other
                                // case falls to the else branch and re-checks the box.
                                if (_clsSettings.CurveType != Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.DISABLED && _steState == STATE.STATE_NONE)
                                {
                                    // Black undoes the red set when blocking. The controls
                                    // re-enabled here are the same ones CheckBox_Checked disables.
                                    btnGroundTCC.Foreground = Brushes.Black;
                                    optFuse.IsEnabled = true;
                                    optRelay.IsEnabled = true;
                                    optCustom.IsEnabled = true;
                                    cboCurve.IsEnabled = true;
                                    // New-curve becomes available again only for the custom curve
                                    // type. For fuse or relay it stays off.
                                    if (optCustom.IsChecked == true)
                                        _blnNewCurveCanExecute = true;
                                    // Edit-curve needs a selected curve whose text is not the
                                    // localized "None" constant. For example, a null selection or
                                    // "None" leaves editing disabled.
                                    if (cboCurve.SelectedItem != null && cboCurve.SelectedItem.ToString() != _clsResources.FindResourceString("Constant:None"))
                                        _blnEditCurveCanExecute = true;
                                    spnMinTrip.IsEnabled = true;
                                    txtMinTrip.IsEnabled = true;
                                    spnAdder.IsEnabled = true;
                                    txtAdder.IsEnabled = true;
                                    spnMultiplier.IsEnabled = true;
                                    txtMultiplier.IsEnabled = true;
                                    spnMinResponseTime.IsEnabled = true;
                                    txtMinResponseTime.IsEnabled = true;
                                    spnMinTripMultiplier.IsEnabled = true;
                                    txtInrushMinTripMultiplier.IsEnabled = true;
                                    spnInrushActiveTime.IsEnabled = true;
                                    txtInrushActiveTime.IsEnabled = true;
                                    spnInstantaneousTrip.IsEnabled = true;
                                    txtInstantaneousTrip.IsEnabled = true;
                                    spnTimeDelay.IsEnabled = true;
                                    txtTimeDelay.IsEnabled = true;
                                    // Same rule as in CheckBox_Checked: the form is not marked
                                    // dirty while _blnHandleThreePhaseV2Controls is true.
                                    if (!_blnHandleThreePhaseV2Controls)
                                    {
                                        MarkDirty();
                                    }
                                }
                                else
                                {
                                    // While user settings are loading the refusal is silent, so
                                    // the box stays unchecked without re-enabling the controls or
                                    // showing a message.
                                    if (!_blnUserSettingsLoading)
                                    {
                                        // Must be set before IsChecked changes, because setting it
                                        // raises CheckBox_Checked at once, and that handler reads
                                        // and clears the flag.
                                        _blnResettingCheckbox = true;
                                        chkBlockGroundCurve.IsChecked = true;
                                        MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:GroundFaultBlockDisableNotAllowed"), _clsResources.FindResourceString("MessageBoxTitle:SystemMessage"), MessageBoxButton.OK, MessageBoxImage.Information);
                                    }
                                }
                            }
                            break;
                        }
                    default:
                        {
                            throw (new Exception("CheckBox_Unchecked: Invalid CheckBox Name"));
                        }
                }
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }
        #endregion
        #region ComboBox Control
        /// <summary>
        /// Decides whether a selection change in one of the settings combos is a user edit that
        /// should mark the form dirty.
        /// </summary>
        protected void ComboBox_SelectionChanged(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Each min-trip, inrush and GFI/OC combo has its own data object, whose NewData
                // flag lets the first selection change after new data pass without marking dirty.
                switch (((ComboBox)sender).Name)
                {
                    case "cboCurve":
                        {
                            // _blnCurvesLoading keeps selection changes made while the curve list
                            // is filled from counting as edits.
                            if (!_blnCurvesLoading)
                            {
                                // Curves combo box selection change
                                MarkDirty();
                            }
                            break;
                        }
                    case "cboMinTrip":
                        {
                            // When the data object reports NewData, the change is taken as coming
                            // from that data, so the flag is cleared and nothing is marked. For
                            // example, with NewData true, the first change only resets the flag
                            // and the next user pick calls MarkDirty.
                            if (!_clsMinTrip.NewData)
                            {
                                // Min Trip combo box selection change
                                if (!_blnDataLoading)
                                {
                                    MarkDirty();
                                }
                            }
                            else
                            {
                                // Clearing NewData here is a one-shot consume, so later changes
                                // from the same data are judged by _blnDataLoading.
                                _clsMinTrip.NewData = false;
                            }
                            break;
                        }
                    case "cboInrushMinTripMultiplier":
                        {
                            // Same NewData handling as cboMinTrip, using _clsIRMinTrip.
                            if (!_clsIRMinTrip.NewData)
                            {
                                // Inrush Min Trip Multiplier combo box selection change
                                if (!_blnDataLoading)
                                {
                                    MarkDirty();
                                }
                            }
                            else
                            {
                                _clsIRMinTrip.NewData = false;
                            }
                            break;
                        }
                    case "cboInrushActiveTime":
                        {
                            // Same handling for the inrush active time combo and _clsIRActiveTime.
                            if (!_clsIRActiveTime.NewData)
                            {
                                // Inrush Active Time combo box selection change
                                if (!_blnDataLoading)
                                {
                                    MarkDirty();
                                }
                            }
                            else
                            {
                                _clsIRActiveTime.NewData = false;
                            }
                            break;
                        }
                    case "cboGFIPercentMinTrip":
                        {
                            // Same handling for the GFI percent min-trip combo and _clsGFIMinTrip.
                            if (!_clsGFIMinTrip.NewData)
                            {
                                // GFI Percent Min Trip combo box selection change
                                if (!_blnDataLoading)
                                {
                                    MarkDirty();
                                }
                            }
                            else
                            {
                                _clsGFIMinTrip.NewData = false;
                            }
                            break;
                        }
                    case "cboGFITimeDelay":
                        {
                            // Same handling for the GFI time delay combo and _clsGFITimeDelay.
                            if (!_clsGFITimeDelay.NewData)
                            {
                                // GFI Time Delay combo box selection change
                                if (!_blnDataLoading)
                                {
                                    MarkDirty();
                                }
                            }
                            else
                            {
                                _clsGFITimeDelay.NewData = false;
                            }
                            break;
                        }
                    case "cboOCTimeDelay":
                        {
                            // Same handling for the OC time delay combo and _clsOCTimeDelay.
                            if (!_clsOCTimeDelay.NewData)
                            {
                                // OC Time Delay combo box selection change
                                if (!_blnDataLoading)
                                {
                                    MarkDirty();
                                }
                            }
                            else
                            {
                                _clsOCTimeDelay.NewData = false;
                            }
                            break;
                        }
                    default:
                        {
                            // A combo wired to this handler but missing here is reported through
                            // the catch, not marked dirty.
                            throw (new Exception("ComboBox_SelectionChanged: Invalid ComboBox Name"));
                        }
                }
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        #endregion
        #endregion
        #endregion
    }
}
