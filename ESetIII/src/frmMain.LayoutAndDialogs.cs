/*
 * Adapts the main window to the current control type and runs the modal flows for creating a
 * custom curve, opening a settings file and editing port settings, and it starts a read-amps
 * operation. HandleLayout branches on _typCurrent. It switches each value between free entry
 * (spinner plus text box) and fixed-choice combo boxes, moves panels between grid columns, and
 * replaces and rebinds the controller's display data objects. The dialog handlers hide this
 * window, show a dialog owned by it, and commit through the controller or SaveCurve only when
 * DialogResult is true. Every handler logs exceptions and passes them to the shared error handler
 * instead of rethrowing.
 */
using C1.WPF.FlexGrid;
using ESetIII.Classes;
using ESetIII.Classes.BaseClasses;
using ESetIII.Classes.Curves;
using ESetIII.Classes.Exceptions;
using ESetIII.Interfaces;
using ESetIII.Properties;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using VelriZa.ErrorHandling;
using static ESetIII.Classes.BaseClasses.clsBRARIMEXBase;
using static ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase;
using static ESetIII.Classes.clsController;

namespace ESetIII
{
    /// <summary>
    /// Interaction logic for frmMain.xaml
    /// </summary>
    public partial class frmMain : Window, IView
    {
        #region Private methods :

        /// <summary>
        /// Rebuilds the visible layout for _typCurrent, which must be set before this is called.
        /// Five control types have a branch; any other value leaves every control as it was. The
        /// MVI branches use combo boxes and hide custom curves. The V2 and V3 branches show
        /// spinners and text boxes, along with the adder, multiplier and minimum response time
        /// rows.
        /// </summary>
        private void HandleLayout()
        {
            // WPF reports IsChecked as bool?, so each check reads it into blnEnable and compares
            // it against blnTemp.
            Nullable<bool> blnEnable;
            bool blnTemp;
            try
            {
                if (_typCurrent == ControlTypes.SINGLE_PHASE_MVI)
                {
                    lblTitle.Text = _clsResources.FindResourceString("Main:lblTitleSinglePhase");
                    btnPhaseTCC.Visibility = Visibility.Hidden;
                    btnGroundTCC.Visibility = Visibility.Hidden;
                    chkBlockGroundCurve.Visibility = Visibility.Hidden;
                    optDisabled.Visibility = Visibility.Hidden;

                    blnEnable = optDisabled.IsChecked;
                    blnTemp = true;
                    // True only when IsChecked has a value and that value is true, so a null
                    // (indeterminate) state counts as unchecked. optDisabled was hidden just
                    // above, so a checked Disabled option would be invisible; the selection moves
                    // to optFuse instead.
                    if (blnEnable.GetValueOrDefault() == blnTemp & blnEnable.HasValue)
                    {
                        optFuse.IsChecked = true;
                    }

                    // On MVI controls min trip is picked from a list, so the combo box replaces
                    // the spinner and text box.
                    spnMinTrip.Visibility = Visibility.Hidden;
                    txtMinTrip.Visibility = Visibility.Hidden;
                    cboMinTrip.Visibility = Visibility.Visible;
                    // The previous min trip display data is disposed before it is replaced, so
                    // repeated layout passes do not leave the old object undisposed.
                    if (_clsMinTrip != null)
                    {
                        _clsMinTrip.Dispose();
                    }
                    // DetermineMinTripDataType chooses which data type to request from the
                    // controller. The new object then becomes the DataContext of the min trip
                    // panel.
                    _clsMinTrip = _Controller.GetDisplayData(DetermineMinTripDataType());
                    spMinTrip.DataContext = clsMinTrip;
                    // Custom curves are not offered on MVI controls. optCustom is hidden,
                    // unchecked and disabled, and the new and edit curve buttons are hidden.
                    optCustom.Visibility = Visibility.Hidden;
                    optCustom.IsChecked = false;
                    optCustom.IsEnabled = false;
                    btnNewCurve.Visibility = Visibility.Hidden;
                    btnEditCurve.Visibility = Visibility.Hidden;

                    blnEnable = optCustom.IsChecked;
                    blnTemp = true;
                    if (blnEnable.GetValueOrDefault() == blnTemp & blnEnable.HasValue)
                    {
                        lblMinTrip.Visibility = Visibility.Hidden;
                        cboMinTrip.Visibility = Visibility.Hidden;
                    }
                    // MVI layouts have no adder, multiplier or minimum response time settings, so
                    // their labels, spinners and text boxes are all hidden.
                    lblAdder.Visibility = Visibility.Hidden;
                    spnAdder.Visibility = Visibility.Hidden;
                    txtAdder.Visibility = Visibility.Hidden;
                    lblMultiplier.Visibility = Visibility.Hidden;
                    spnMultiplier.Visibility = Visibility.Hidden;
                    txtMultiplier.Visibility = Visibility.Hidden;
                    lblMinResponseTime.Visibility = Visibility.Hidden;
                    spnMinResponseTime.Visibility = Visibility.Hidden;
                    txtMinResponseTime.Visibility = Visibility.Hidden;


                    // Single-phase MVI shows only the inrush restraint and overcurrent time delay
                    // panels. Ground fault and instant trip are hidden.
                    brdInrushRestraint.Visibility = System.Windows.Visibility.Visible;
                    brdGroundFault.Visibility = System.Windows.Visibility.Hidden;
                    brdInstantTrip.Visibility = System.Windows.Visibility.Hidden;
                    brdOCTimeDelay.Visibility = System.Windows.Visibility.Visible;

                    // Single-phase MVI puts the overcurrent time delay panel in column 1. The
                    // three-phase MVI branch uses column 2, because its ground fault panel is also
                    // visible.
                    Grid.SetColumn(brdOCTimeDelay, 1);




                    // Inrush min trip multiplier, inrush active time and overcurrent time delay
                    // also switch from free entry to combo boxes.
                    spnMinTripMultiplier.Visibility = System.Windows.Visibility.Hidden;
                    txtInrushMinTripMultiplier.Visibility = System.Windows.Visibility.Hidden;
                    cboInrushMinTripMultiplier.Visibility = System.Windows.Visibility.Visible;
                    spnInrushActiveTime.Visibility = System.Windows.Visibility.Hidden;
                    txtInrushActiveTime.Visibility = System.Windows.Visibility.Hidden;
                    cboInrushActiveTime.Visibility = System.Windows.Visibility.Visible;
                    spnTimeDelay.Visibility = System.Windows.Visibility.Hidden;
                    txtTimeDelay.Visibility = System.Windows.Visibility.Hidden;
                    cboOCTimeDelay.Visibility = System.Windows.Visibility.Visible;

                    // The old inrush and overcurrent display data objects are disposed before they
                    // are fetched again, so repeated layout passes do not leave the previous ones
                    // undisposed.
                    if (_clsIRMinTrip != null)
                    {
                        _clsIRMinTrip.Dispose();
                    }
                    if (_clsIRActiveTime != null)
                    {
                        _clsIRActiveTime.Dispose();
                    }
                    if (_clsOCTimeDelay != null)
                    {
                        _clsOCTimeDelay.Dispose();
                    }

                    // Fresh objects are fetched only after the old ones are disposed, and are
                    // bound right after. The order is dispose, fetch, then assign the DataContext.
                    _clsIRMinTrip = _Controller.GetDisplayData(DataTypes.TYPE_IR_MIN_TRIP);
                    _clsIRActiveTime = _Controller.GetDisplayData(DataTypes.TYPE_IR_ACTIVE_TIME);
                    _clsOCTimeDelay = _Controller.GetDisplayData(DataTypes.TYPE_OC_TIME_DELAY);

                    spIRMinTrip.DataContext = clsIRMinTrip;
                    spIRActiveTime.DataContext = clsIRActiveTime;
                    spOCTimeDelay.DataContext = clsOCTimeDelay;

                    // The setup password command is turned off for MVI controls. All V2 and V3
                    // branches turn it back on.
                    _blnSetupPasswordCanExecute = false;

                    // The reverse fault indication menu item is enabled only in the three-phase V2
                    // and V3 branches.
                    mniCom_ReverseFaultIndication.IsEnabled = false;

                    // Runs the checkbox's own uncheck handler directly with null event arguments,
                    // so that handler must not depend on its arguments.
                    CheckBox_Unchecked(chkBlockGroundCurve, null);
                }
                else if (_typCurrent == ControlTypes.THREE_PHASE_MVI)
                {
                    // Three-phase MVI mirrors the single-phase MVI branch, except that it shows
                    // the ground fault panel and also manages the GFI min trip and GFI time delay
                    // data.
                    lblTitle.Text = _clsResources.FindResourceString("Main:lblTitleThreePhase");
                    btnPhaseTCC.Visibility = Visibility.Hidden;
                    btnGroundTCC.Visibility = Visibility.Hidden;
                    chkBlockGroundCurve.Visibility = Visibility.Hidden;
                    optDisabled.Visibility = Visibility.Hidden;

                    blnEnable = optDisabled.IsChecked;
                    blnTemp = true;
                    if (blnEnable.GetValueOrDefault() == blnTemp & blnEnable.HasValue)
                    {
                        optFuse.IsChecked = true ;
                    }

                    spnMinTrip.Visibility = Visibility.Hidden;
                    txtMinTrip.Visibility = Visibility.Hidden;
                    cboMinTrip.Visibility = Visibility.Visible;
                    if (_clsMinTrip != null)
                    {
                        _clsMinTrip.Dispose();
                    }
                    _clsMinTrip = _Controller.GetDisplayData(DetermineMinTripDataType());
                    spMinTrip.DataContext = clsMinTrip;
                    optCustom.Visibility = Visibility.Hidden;
                    optCustom.IsChecked = false;
                    optCustom.IsEnabled = false;
                    btnNewCurve.Visibility = Visibility.Hidden;
                    btnEditCurve.Visibility = Visibility.Hidden;

                    blnEnable = optCustom.IsChecked;
                    blnTemp = true;
                    if (blnEnable.GetValueOrDefault() == blnTemp & blnEnable.HasValue)
                    {
                        lblMinTrip.Visibility = Visibility.Hidden;
                        cboMinTrip.Visibility = Visibility.Hidden;
                    }
                    lblAdder.Visibility = Visibility.Hidden;
                    spnAdder.Visibility = Visibility.Hidden;
                    txtAdder.Visibility = Visibility.Hidden;
                    lblMultiplier.Visibility = Visibility.Hidden;
                    spnMultiplier.Visibility = Visibility.Hidden;
                    txtMultiplier.Visibility = Visibility.Hidden;
                    lblMinResponseTime.Visibility = Visibility.Hidden;
                    spnMinResponseTime.Visibility = Visibility.Hidden;
                    txtMinResponseTime.Visibility = Visibility.Hidden;


                    brdInrushRestraint.Visibility = System.Windows.Visibility.Visible;
                    brdGroundFault.Visibility = System.Windows.Visibility.Visible;
                    brdInstantTrip.Visibility = System.Windows.Visibility.Hidden;
                    brdOCTimeDelay.Visibility = System.Windows.Visibility.Visible;

                    // Column 2 places the overcurrent time delay panel beside the visible ground
                    // fault panel rather than in column 1.
                    Grid.SetColumn(brdOCTimeDelay, 2);
                    spnMinTripMultiplier.Visibility = System.Windows.Visibility.Hidden;
                    txtInrushMinTripMultiplier.Visibility = System.Windows.Visibility.Hidden;
                    cboInrushMinTripMultiplier.Visibility = System.Windows.Visibility.Visible;
                    spnInrushActiveTime.Visibility = System.Windows.Visibility.Hidden;
                    txtInrushActiveTime.Visibility = System.Windows.Visibility.Hidden;
                    cboInrushActiveTime.Visibility = System.Windows.Visibility.Visible;
                    spnTimeDelay.Visibility = System.Windows.Visibility.Hidden;
                    txtTimeDelay.Visibility = System.Windows.Visibility.Hidden;
                    cboOCTimeDelay.Visibility = System.Windows.Visibility.Visible;

                    if (_clsIRMinTrip != null)
                    {
                        _clsIRMinTrip.Dispose();
                    }
                    if (_clsIRActiveTime != null)
                    {
                        _clsIRActiveTime.Dispose();
                    }
                    // The GFI display data objects are disposed and fetched again only in this
                    // branch. The single-phase MVI branch leaves them untouched.
                    if (_clsGFIMinTrip != null)
                    {
                        _clsGFIMinTrip.Dispose();
                    }
                    if (_clsGFITimeDelay != null)
                    {
                        _clsGFITimeDelay.Dispose();
                    }
                    if (_clsOCTimeDelay != null)
                    {
                        _clsOCTimeDelay.Dispose();
                    }

                    _clsIRMinTrip = _Controller.GetDisplayData(DataTypes.TYPE_IR_MIN_TRIP);
                    _clsIRActiveTime = _Controller.GetDisplayData(DataTypes.TYPE_IR_ACTIVE_TIME);
                    _clsGFIMinTrip = _Controller.GetDisplayData(DataTypes.TYPE_GFI_MIN_TRIP);
                    _clsGFITimeDelay = _Controller.GetDisplayData(DataTypes.TYPE_GFI_TIME_DELAY);
                    _clsOCTimeDelay = _Controller.GetDisplayData(DataTypes.TYPE_OC_TIME_DELAY);

                    spIRMinTrip.DataContext = clsIRMinTrip;
                    spIRActiveTime.DataContext = clsIRActiveTime;
                    // Only this branch binds the GFI panels; the other branches leave their
                    // DataContext unchanged.
                    spGFIMinTrip.DataContext = clsGFIMinTrip;
                    spGFITimeDelay.DataContext = clsGFITimeDelay;
                    spOCTimeDelay.DataContext = clsOCTimeDelay;

                    _blnSetupPasswordCanExecute = false;

                    mniCom_ReverseFaultIndication.IsEnabled = false;

                    CheckBox_Unchecked(chkBlockGroundCurve, null);
                }
                else if (_typCurrent == ControlTypes.SINGLE_PHASE_V2)
                {
                    // Single-phase V2 offers custom curves and the Disabled option but keeps both
                    // TCC buttons hidden.
                    lblTitle.Text = _clsResources.FindResourceString("Main:lblTitleSinglePhaseV2");
                    btnPhaseTCC.Visibility = Visibility.Hidden;
                    btnGroundTCC.Visibility = Visibility.Hidden;
                    chkBlockGroundCurve.Visibility = Visibility.Hidden;

                    optCustom.Visibility = Visibility.Visible;
                    optCustom.IsEnabled = true;
                    btnNewCurve.Visibility = Visibility.Visible;
                    btnEditCurve.Visibility = Visibility.Visible;

                    optDisabled.Visibility = Visibility.Visible;
                    blnEnable = optDisabled.IsChecked;
                    blnTemp = true;
                    // optDisabled is visible here, yet a checked Disabled option is still switched
                    // to Fuse on each layout pass.
                    if (blnEnable.GetValueOrDefault() == blnTemp & blnEnable.HasValue)
                    {
                        optFuse.IsChecked = true;
                    }

                    // V2 and V3 branches restore free entry for min trip. They do not fetch
                    // display data again or change any DataContext, so bindings set by an earlier
                    // MVI pass remain.
                    spnMinTrip.Visibility = Visibility.Visible;
                    txtMinTrip.Visibility = Visibility.Visible;
                    cboMinTrip.Visibility = Visibility.Hidden;

                    // The adder, multiplier and minimum response time rows, hidden for MVI, are
                    // shown again.
                    lblAdder.Visibility = Visibility.Visible;
                    spnAdder.Visibility = Visibility.Visible;
                    txtAdder.Visibility = Visibility.Visible;
                    lblMultiplier.Visibility = Visibility.Visible;
                    spnMultiplier.Visibility = Visibility.Visible;
                    txtMultiplier.Visibility = Visibility.Visible;
                    lblMinResponseTime.Visibility = Visibility.Visible;
                    spnMinResponseTime.Visibility = Visibility.Visible;
                    txtMinResponseTime.Visibility = Visibility.Visible;


                    // Single-phase V2 shows inrush restraint, instant trip and overcurrent time
                    // delay, and hides ground fault.
                    brdInrushRestraint.Visibility = System.Windows.Visibility.Visible;
                    brdGroundFault.Visibility = System.Windows.Visibility.Hidden;
                    brdInstantTrip.Visibility = System.Windows.Visibility.Visible;
                    brdOCTimeDelay.Visibility = System.Windows.Visibility.Visible;

                    // Both the instant trip and overcurrent time delay panels are assigned to
                    // column 1. This undoes the column 2 set by a previous three-phase MVI pass.
                    Grid.SetColumn(brdInstantTrip, 1);
                    Grid.SetColumn(brdOCTimeDelay, 1);

                    // Inrush and time delay values return to spinner and text box entry, and their
                    // combo boxes are hidden.
                    spnMinTripMultiplier.Visibility = System.Windows.Visibility.Visible;
                    txtInrushMinTripMultiplier.Visibility = System.Windows.Visibility.Visible;
                    cboInrushMinTripMultiplier.Visibility = System.Windows.Visibility.Hidden;
                    spnInrushActiveTime.Visibility = System.Windows.Visibility.Visible;
                    txtInrushActiveTime.Visibility = System.Windows.Visibility.Visible;
                    cboInrushActiveTime.Visibility = System.Windows.Visibility.Hidden;
                    spnTimeDelay.Visibility = System.Windows.Visibility.Visible;
                    txtTimeDelay.Visibility = System.Windows.Visibility.Visible;
                    cboOCTimeDelay.Visibility = System.Windows.Visibility.Hidden;

                    _blnSetupPasswordCanExecute = true;

                    mniCom_ReverseFaultIndication.IsEnabled = false;

                    // As in the MVI branches, the block ground curve checkbox's uncheck handling
                    // is applied on every pass.
                    CheckBox_Unchecked(chkBlockGroundCurve, null);

                }
                else if (_typCurrent == ControlTypes.THREE_PHASE_V2)
                {
                    // Three-phase V2 and V3 differ here only in the title resource. Both show the
                    // phase and ground TCC buttons.
                    lblTitle.Text = _clsResources.FindResourceString("Main:lblTitleThreePhaseV2");
                    btnPhaseTCC.Visibility = Visibility.Visible;
                    btnGroundTCC.Visibility = Visibility.Visible;
                    chkBlockGroundCurve.Visibility = Visibility.Hidden;

                    optCustom.Visibility = Visibility.Visible;
                    optCustom.IsEnabled = true;
                    btnNewCurve.Visibility = Visibility.Visible;
                    btnEditCurve.Visibility = Visibility.Visible;

                    optDisabled.Visibility = Visibility.Visible;
                    blnEnable = optDisabled.IsChecked;
                    blnTemp = true;
                    if (blnEnable.GetValueOrDefault() == blnTemp & blnEnable.HasValue)
                    {
                        optFuse.IsChecked = true;
                    }

                    spnMinTrip.Visibility = Visibility.Visible;
                    txtMinTrip.Visibility = Visibility.Visible;
                    cboMinTrip.Visibility = Visibility.Hidden;

                    lblAdder.Visibility = Visibility.Visible;
                    spnAdder.Visibility = Visibility.Visible;
                    txtAdder.Visibility = Visibility.Visible;
                    lblMultiplier.Visibility = Visibility.Visible;
                    spnMultiplier.Visibility = Visibility.Visible;
                    txtMultiplier.Visibility = Visibility.Visible;
                    lblMinResponseTime.Visibility = Visibility.Visible;
                    spnMinResponseTime.Visibility = Visibility.Visible;
                    txtMinResponseTime.Visibility = Visibility.Visible;


                    brdInrushRestraint.Visibility = System.Windows.Visibility.Visible;
                    brdGroundFault.Visibility = System.Windows.Visibility.Hidden;
                    brdInstantTrip.Visibility = System.Windows.Visibility.Visible;
                    brdOCTimeDelay.Visibility = System.Windows.Visibility.Visible;

                    Grid.SetColumn(brdInstantTrip, 1);
                    Grid.SetColumn(brdOCTimeDelay, 1);

                    spnMinTripMultiplier.Visibility = System.Windows.Visibility.Visible;
                    txtInrushMinTripMultiplier.Visibility = System.Windows.Visibility.Visible;
                    cboInrushMinTripMultiplier.Visibility = System.Windows.Visibility.Hidden;
                    spnInrushActiveTime.Visibility = System.Windows.Visibility.Visible;
                    txtInrushActiveTime.Visibility = System.Windows.Visibility.Visible;
                    cboInrushActiveTime.Visibility = System.Windows.Visibility.Hidden;
                    spnTimeDelay.Visibility = System.Windows.Visibility.Visible;
                    txtTimeDelay.Visibility = System.Windows.Visibility.Visible;
                    cboOCTimeDelay.Visibility = System.Windows.Visibility.Hidden;

                    _blnSetupPasswordCanExecute = true;

                    // Reverse fault indication is enabled only for three-phase V2 and V3 controls.
                    mniCom_ReverseFaultIndication.IsEnabled = true;

                    // The block ground curve checkbox is hidden, but its state still sets the
                    // ground TCC button colour: red when checked, black when unchecked or null.
                    blnEnable = chkBlockGroundCurve.IsChecked;
                    blnTemp = true;
                    if (blnEnable.GetValueOrDefault() == blnTemp & blnEnable.HasValue)
                    {
                        btnGroundTCC.Foreground = System.Windows.Media.Brushes.Red;
                    }
                    else
                    {
                        btnGroundTCC.Foreground = System.Windows.Media.Brushes.Black;
                    }

                    // Called last so that the V2-specific control handling applies on top of the
                    // visibility set above. The V3 branch calls it as well.
                    HandleThreePhaseV2Controls();
                }
                else if (_typCurrent == ControlTypes.THREE_PHASE_V3)
                {
                    // Apart from the title resource, the V3 branch repeats every step of the
                    // three-phase V2 branch.
                    lblTitle.Text = _clsResources.FindResourceString("Main:lblTitleThreePhaseV3");
                    btnPhaseTCC.Visibility = Visibility.Visible;
                    btnGroundTCC.Visibility = Visibility.Visible;
                    chkBlockGroundCurve.Visibility = Visibility.Hidden;

                    optCustom.Visibility = Visibility.Visible;
                    optCustom.IsEnabled = true;
                    btnNewCurve.Visibility = Visibility.Visible;
                    btnEditCurve.Visibility = Visibility.Visible;

                    optDisabled.Visibility = Visibility.Visible;
                    blnEnable = optDisabled.IsChecked;
                    blnTemp = true;
                    if (blnEnable.GetValueOrDefault() == blnTemp & blnEnable.HasValue)
                    {
                        optFuse.IsChecked = true;
                    }

                    spnMinTrip.Visibility = Visibility.Visible;
                    txtMinTrip.Visibility = Visibility.Visible;
                    cboMinTrip.Visibility = Visibility.Hidden;

                    lblAdder.Visibility = Visibility.Visible;
                    spnAdder.Visibility = Visibility.Visible;
                    txtAdder.Visibility = Visibility.Visible;
                    lblMultiplier.Visibility = Visibility.Visible;
                    spnMultiplier.Visibility = Visibility.Visible;
                    txtMultiplier.Visibility = Visibility.Visible;
                    lblMinResponseTime.Visibility = Visibility.Visible;
                    spnMinResponseTime.Visibility = Visibility.Visible;
                    txtMinResponseTime.Visibility = Visibility.Visible;


                    brdInrushRestraint.Visibility = System.Windows.Visibility.Visible;
                    brdGroundFault.Visibility = System.Windows.Visibility.Hidden;
                    brdInstantTrip.Visibility = System.Windows.Visibility.Visible;
                    brdOCTimeDelay.Visibility = System.Windows.Visibility.Visible;

                    Grid.SetColumn(brdInstantTrip, 1);
                    Grid.SetColumn(brdOCTimeDelay, 1);

                    spnMinTripMultiplier.Visibility = System.Windows.Visibility.Visible;
                    txtInrushMinTripMultiplier.Visibility = System.Windows.Visibility.Visible;
                    cboInrushMinTripMultiplier.Visibility = System.Windows.Visibility.Hidden;
                    spnInrushActiveTime.Visibility = System.Windows.Visibility.Visible;
                    txtInrushActiveTime.Visibility = System.Windows.Visibility.Visible;
                    cboInrushActiveTime.Visibility = System.Windows.Visibility.Hidden;
                    spnTimeDelay.Visibility = System.Windows.Visibility.Visible;
                    txtTimeDelay.Visibility = System.Windows.Visibility.Visible;
                    cboOCTimeDelay.Visibility = System.Windows.Visibility.Hidden;

                    _blnSetupPasswordCanExecute = true;

                    mniCom_ReverseFaultIndication.IsEnabled = true;

                    blnEnable = chkBlockGroundCurve.IsChecked;
                    blnTemp = true;
                    if (blnEnable.GetValueOrDefault() == blnTemp & blnEnable.HasValue)
                    {
                        btnGroundTCC.Foreground = System.Windows.Media.Brushes.Red;
                    }
                    else
                    {
                        btnGroundTCC.Foreground = System.Windows.Media.Brushes.Black;
                    }

                    HandleThreePhaseV2Controls();
                }

            }
            catch (Exception ex)
            {
                // A failure partway through can leave the layout partly applied. The exception is
                // only logged and passed to the error handler.
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// Opens frmEditCurve in NEW mode, seeded with a fresh custom curve and the current adder,
        /// multiplier, minimum response time and min trip values. On OK it saves and selects the
        /// curve and marks the settings dirty. Returns true once the dialog has closed, whether OK
        /// or cancelled, and false only when an exception occurs.
        /// </summary>
        private bool HandleNewCurve()
        {
            // This routine handles execution of the new curve command . 			

            bool blnRes = false;
            clsLogging clsLogger = clsLogging.Instance(ref _sfkState);
            clsBRARIMEXCustomCurve clsCurve = null;

            try
            {
                clsLogger.LogMessage("frmMain - HandleNewCurve: Creating new curve ... ");

                // The main window stays hidden while the editor is open and is shown again on both
                // the normal path and the catch path.
                this.Hide();

                // DetermineEditCurveFormStyle sets the editor's style. Setting Owner ties the
                // modal dialog to this window.
                _frmEditCurve = new frmEditCurve(ref _sfkState, ref _clsResources, _Controller, frmEditCurve.Type.NEW ,DetermineEditCurveFormStyle());
                _frmEditCurve.Owner = this;

                // The new curve takes its control type from _typCurrent and its setting type from
                // the adder's setting in the current default settings.
                clsCurve = new clsBRARIMEXCustomCurve(ref _sfkState);
                clsCurve.ControlType = _typCurrent;
                clsCurve.SettingType = _setControlDefaultSettings.Adder.SettingType;

                _frmEditCurve.Curve = clsCurve;
                // Each value is parsed with the form's culture and then passed on as text
                // formatted by ToString in the current thread culture. With an English culture,
                // for example, "1,234.5" parses to 1234.5 and is passed as "1234.5". Text that
                // does not parse throws, and the catch below handles it.
                _frmEditCurve.Adder = double.Parse(txtAdder.Text, NumberStyles.Number, _cicCultureInfo).ToString();
                _frmEditCurve.Multiplier = double.Parse(txtMultiplier.Text, NumberStyles.Number, _cicCultureInfo).ToString();
                _frmEditCurve.MinResponseTime = double.Parse(txtMinResponseTime.Text, NumberStyles.Number, _cicCultureInfo).ToString();
                // Min trip must be a whole number. Text with non-zero fractional digits such as
                // "12.5" fails int.Parse and is caught below, so the editor never opens.
                _frmEditCurve.MinTrip = int.Parse(txtMinTrip.Text, NumberStyles.Number, _cicCultureInfo).ToString();
                _frmEditCurve.ShowDialog();
                // DialogResult is a bool?; only an explicit true commits the curve, while a
                // cancelled or closed dialog is discarded.
                if (_frmEditCurve.DialogResult == true)
                {
                    // The curve is saved before optCustom is checked and the curve is selected by
                    // its name as a custom curve. MarkDirty then flags the settings as changed.
                    SaveCurve(_frmEditCurve.Curve);
                    clsLogger.LogMessage("frmMain - HandleNewCurve: Curve data changes saved");
                    optCustom.IsChecked = true;
                    SelectCurve(_frmEditCurve.Curve.Name, CurveTypes.CUSTOM);
                    MarkDirty();
                }
                else
                {
                    clsLogger.LogMessage("frmMain - HandleNewCurve: Curve data changes discarded");
                }
                // References to the closed editor and the seed curve are cleared for both
                // outcomes.
                _frmEditCurve = null;
                clsCurve = null;

                this.Show();

                blnRes = true;
            }
            catch (Exception ex)
            {
                // Showing the window again here keeps a failed parse or editor error from leaving
                // the main window hidden.
                this.Show();
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
            return blnRes;
        }

        /// <summary>
        /// Asks CheckDirty(true) first; when that returns false, no dialog is shown and the result
        /// is false. Otherwise it lets the user pick a settings file and returns the result of
        /// OpenUserSettingsFile, or false if the dialog is cancelled.
        /// </summary>
        private bool HandleOpen()
        {
            // This routine handles execution of the open command . 

            bool blnRes = false;
            clsLogging clsLogger = clsLogging.Instance(ref _sfkState);
            OpenFileDialog clsFileDialog = null;
            string strPath = string.Empty;
            string strSettingsPath = string.Empty;

            try
            {
                clsLogger.LogMessage("frmMain - HandleOpen: Handling Open Command ... ");

                if (CheckDirty(true))
                {
                    clsFileDialog = new OpenFileDialog();
                    // The last folder opened is reused only when it is non-empty and still exists
                    // on disk.
                    if ((Settings.Default.LastOpenPath != null)
                        && (Settings.Default.LastOpenPath.ToString() != string.Empty)
                        && (Directory.Exists(Settings.Default.LastOpenPath)))
                    {
                        strPath = Settings.Default.LastOpenPath;
                    }
                    else
                    {
                        // Falls back to the settingsDirectory app setting. A missing key makes
                        // strPath null, so Contains throws and the general catch below handles it.
                        strPath = ConfigurationManager.AppSettings["settingsDirectory"];
                        if (strPath.Contains("~"))
                        {
                            // Replaces the first character with the common documents folder. For
                            // example, "~\Settings" becomes the common documents path followed by
                            // "\Settings". The first character is dropped whenever "~" appears
                            // anywhere in the path.
                            strPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + strPath.Substring(1, strPath.Length - 1);
                        }
                    }

                    clsFileDialog.Title = "Select settings file";
                    clsFileDialog.DefaultExt = ".st3";
                    // Two formats can be chosen, .st3 and .set, and .st3 is the default extension.
                    clsFileDialog.Filter = "ESetIII settings (.st3)|*.st3|ESetII settings (.set)|*.set";
                    clsFileDialog.InitialDirectory = strPath;

                    if (clsFileDialog.ShowDialog() == true)
                    {
                        // The chosen folder is saved before the file is read, so the next Open
                        // starts there even if this file proves invalid.
                        Settings.Default.LastOpenPath = System.IO.Path.GetDirectoryName(clsFileDialog.FileName);
                        Settings.Default.Save();

                        // The path is kept in strSettingsPath so the invalid-file message below
                        // can name it.
                        strSettingsPath = clsFileDialog.FileName;
                        blnRes = OpenUserSettingsFile(clsFileDialog.FileName);
                    }
                    else
                    {
                        // Action canceled
                        clsLogger.LogMessage("frmMain - HandleOpen: Settings open cancelled");
                    }
                }
            }
            catch (InvalidUserSettingsFileException ex)
            {
                // An invalid settings file gets its own message, with FILE_NAME replaced by the
                // chosen path. It is logged but not passed to the general error handler, and the
                // result stays false.
                MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:InvalidUserSettingsFile").Replace("FILE_NAME", strSettingsPath), _clsResources.FindResourceString("MessageBoxTitle:SettingsLoadError"), MessageBoxButton.OK, MessageBoxImage.Error);
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
            finally
            {
                clsFileDialog = null;
            }

            return blnRes;
        }

        /// <summary>
        /// Shows the port settings dialog preloaded with the controller's current port settings and
        /// writes them back only on OK. Returns true once the dialog has closed, and false on an
        /// exception.
        /// </summary>
        private bool HandlePortSettings()
        {
            // This routine handles execution of the port settings command . 

            bool blnRes = false;
            clsLogging clsLogger = clsLogging.Instance(ref _sfkState);

            try
            {
                clsLogger.LogMessage("frmMain - HandlePortSettings: Editing port settings ... ");

                // The main window is hidden while the dialog is open and shown again after it
                // closes normally.
                this.Hide();

                _frmPortSettings = new frmPortSettings(ref _sfkState, ref _clsResources);
                _frmPortSettings.Owner = this;

                _frmPortSettings.Settings = _Controller.GetPortSettings();
                _frmPortSettings.ShowDialog();

                // Only an explicit true from the dialog sends the edited settings to the
                // controller. Cancelling keeps the controller's existing port settings.
                if (_frmPortSettings.DialogResult == true)
                {
                    _Controller.SetPortSettings(_frmPortSettings.Settings);
                    clsLogger.LogMessage("frmMain - HandlePortSettings: Port setting changes saved");
                }
                else
                {
                    clsLogger.LogMessage("frmMain - HandlePortSettings: Port setting changes discarded");
                }
                _frmPortSettings = null;

                this.Show();

                blnRes = true;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
            return blnRes;
        }

        /// <summary>
        /// Switches the form into the read-amps state, disables the controls through
        /// HandleControls(false) and asks the controller to auto-detect the control type. A true
        /// result means only that AutoDetectControlType returned without throwing.
        /// </summary>
        private bool HandleReadAmps()
        {
            bool blnRes = false;
            clsLogging clsLogger = clsLogging.Instance(ref _sfkState);

            try
            {
                // The state, the communicating flag and the disabled controls are set first, so
                // they are already in place while AutoDetectControlType runs. On an exception they
                // are not reset here.
                _steState = STATE.STATE_READ_AMPS;
                _blnCommunicating = true;
                HandleControls(false);


                clsLogger.LogMessage("frmMain - HandleReadAmps: Handling Read Amps Command ... ");

                _Controller.AutoDetectControlType();

                blnRes = true;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }

            return blnRes;

        }

        #endregion Private methods

    }
}
