/*
 * A WPF dialog that shows one fault reading, with a layout chosen by the data object's control
 * type. The constructor stores the shared state, the resource lookup and the data object, then
 * hooks the Loaded, Closing and OK click handlers. On load, SetupForm hides the three-phase parts
 * and shrinks the window for single-phase types, and DisplayData then fills the LEDs and amp text
 * boxes, swapping phases A and C when reverse fault is enabled. Every handler except Form_Closing
 * logs exceptions and passes them to the shared error handler instead of letting them escape.
 * Form_Closing unhooks the handlers, defaults DialogResult to false and sets the Disposed flag.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;
using Gauges;
using ESetIII.Classes;
using ESetIII.Classes.BaseClasses;
using VelriZa.ErrorHandling;
using VelriZa.State;

namespace ESetIII
{
    /// <summary>
    /// Interaction logic for frmFaultData.xaml
    /// </summary>
    public partial class frmFaultData : Window
    {
        #region "Member Variables"

        // The shared framework state object
        private clsState _sfkState = null;

        /// <summary>
        /// Resource lookup used by DisplayData to fetch the localized reverse-fault status message.
        /// </summary>
        protected clsResources _clsResources;

        // Has the object been disposed
        private Boolean _blnDisposed = false;

        // Is the form loading
        private Boolean _blnFormLoading = false;

        // private values
        private ESetIII.Classes.clsFaultData _clsData;

        #endregion
        #region "Constructors"
        /// <summary>
        /// Contructor
        /// </summary>
        public frmFaultData(ref clsState sfkState, ref clsResources clsResource, ESetIII.Classes.clsFaultData clsData)
        {
            // A failure here is logged and handled rather than rethrown, so the window can still
            // be created with some fields left unset.
            try
            {
                // The loading flag and wait cursor stay set until the finally block of Form_Loaded
                // resets them.
                _blnFormLoading = true;
                this.Cursor = Cursors.Wait;
                // Load the ui from the xaml file
                InitializeComponent();
                // Store the object reference to the shared framework state object
                _sfkState = sfkState;
                // Only the references are kept. DisplayData reads the data object once, on load,
                // so later changes to it are not reflected on screen.
                _clsResources = clsResource;
                _clsData = clsData;
                // register events to handle during initialization
                this.Loaded += new RoutedEventHandler(Form_Loaded);
                // Form_Closing also removes these same handlers.
                this.Closing += new System.ComponentModel.CancelEventHandler(Form_Closing);
                // OK is the only button routed to Button_Click, and the switch below accepts only
                // its name.
                this.btnOK.Click += new RoutedEventHandler(Button_Click);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }
        #endregion
        #region "Private and protected event handlers"
        /// <summary>
        /// Generic button handler. - checks name.
        /// </summary>
        protected void Button_Click(Object sender, EventArgs e)
        {
            try
            {
                // The cast throws if the sender is not a Button, and the catch below logs that.
                Button btnCaller = (Button)sender;
                String strButtonName = btnCaller.Name;
                switch (strButtonName)
                {
                    // On a window shown with ShowDialog, setting DialogResult closes it, and
                    // Form_Closing then finds a non-null result.
                    case "btnOK":
                        // close
                        DialogResult = true;
                        break;
                    default:
                        // Unknown button names are turned into an exception so they go through the
                        // same log and handler path.
                        throw new Exception("Button_Click: Invalid Button Name");
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }
        /// <summary>
        /// Event hander to initialize the form once it has been loaded
        /// </summary>
        protected void Form_Loaded(System.Object sender, System.EventArgs e)
        {
            try
            {
                // This runs in Loaded rather than in the constructor because SetupForm reads row
                // ActualHeight values, which are only measured after layout. Hiding comes before
                // the values are filled in.
                SetupForm();
                DisplayData();
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
            finally
            {
                // The finally block restores the cursor and clears the flag even when setup or
                // display fails.
                this.Cursor = Cursors.Arrow;
                _blnFormLoading = false;
            }
        }
        /// <summary>
        /// Clean up routine for the form
        /// </summary>        
        protected void Form_Closing(System.Object sender, System.ComponentModel.CancelEventArgs e)
        {
            // remove the event handlers
            this.Loaded -= new RoutedEventHandler(Form_Loaded);
            // Removing with fresh delegate instances works because delegate equality compares the
            // target and method, not the instance.
            this.Closing -= new System.ComponentModel.CancelEventHandler(Form_Closing);
            this.btnOK.Click -= new RoutedEventHandler(Button_Click);

            // if the DialogResult has not been set assume that they user has cancelled
            if (this.DialogResult == null)
            {
                // A null result means the window was closed some other way, such as the title bar.
                // Setting false makes the caller see a cancel.
                this.DialogResult = false;
            }

            // flag that we have been disposed
            _blnDisposed = true;
        }
        #endregion
        #region "Public methods"
        /// <summary>
        /// Becomes true once Form_Closing has run, so the owner can tell the window has closed.
        /// </summary>
        public Boolean Disposed
        {
            get
            {
                return _blnDisposed;
            }
        }
        #endregion
        #region "Private methods"

        private void DisplayData()
        {
            try
            {
                // The status label shows the reverse-fault message only when that mode is on.
                // Otherwise it is cleared.
                if (_clsData.ReverseFaultEnabled == true)
                {
                    lblStatus.Content = _clsResources.FindResourceString("StatusMessage:ReverseFaultActive");
                }
                else
                {
                    lblStatus.Content = "";
                }

                // Each supported control type fills its own set of controls. Any other type throws
                // and leaves the fields blank.
                switch (_clsData.ControlType)
                {
                    case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI:
                    case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2:
                        // Single-phase types show only the phase A amps and the fault count. Gray
                        // text marks an invalid fault status, and white marks a valid one.
                        ledPhaseA.IsActive = true;
                        lblTotalFaults.Content = _clsData.FaultCounter.ToString();
                        txtPhaseAAmps.Text = _clsData.FaultAmpsPhaseA.ToString();
                        if (_clsData.FaultStatusInvalid)
                        {
                            txtPhaseAAmps.Foreground = System.Windows.Media.Brushes.Gray;
                        }
                        else
                        {
                            txtPhaseAAmps.Foreground = System.Windows.Media.Brushes.White;
                        }
                        break;
                    case clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI:
                    case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2:
                    case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3:
                        lblTotalFaults.Content = _clsData.FaultCounter.ToString();

                        // For three-phase types, the manual, GFI and remote trip LEDs copy their
                        // flags directly. SetupForm keeps the manual and remote LEDs hidden,
                        // though.
                        ledManualTrip.IsActive = _clsData.ManualTripActive;
                        ledGFIFaultTrip.IsActive = _clsData.GFITripActive;
                        ledRemoteTrip.IsActive = _clsData.RemoteTripActive;

                        // With reverse fault on, the phase A trip flag lights LED C. These two
                        // assignments survive only when a manual or remote trip is active, because
                        // the else branch further down sets all three phase LEDs again.
                        if (_clsData.ReverseFaultEnabled == true)
                        {
                            ledPhaseC.IsActive = _clsData.PhaseATripActive;
                        }
                        else
                        {
                            ledPhaseA.IsActive = _clsData.PhaseATripActive;
                        }

                        // A manual or remote trip forces all three amp readings to "0" in gray,
                        // whatever the stored amps are.
                        if (_clsData.ManualTripActive == true ||
                            _clsData.RemoteTripActive == true)
                        {
                            txtPhaseAAmps.Foreground = System.Windows.Media.Brushes.Gray;
                            txtPhaseBAmps.Foreground = System.Windows.Media.Brushes.Gray;
                            txtPhaseCAmps.Foreground = System.Windows.Media.Brushes.Gray;
                            txtPhaseAAmps.Text = "0";
                            txtPhaseBAmps.Text = "0";
                            txtPhaseCAmps.Text = "0";
                        }
                        else
                        {
                            // Without a manual or remote trip, the color again depends only on the
                            // invalid-status flag.
                            if (_clsData.FaultStatusInvalid)
                            {
                                txtPhaseAAmps.Foreground = System.Windows.Media.Brushes.Gray;
                                txtPhaseBAmps.Foreground = System.Windows.Media.Brushes.Gray;
                                txtPhaseCAmps.Foreground = System.Windows.Media.Brushes.Gray;
                            }
                            else
                            {
                                txtPhaseAAmps.Foreground = System.Windows.Media.Brushes.White;
                                txtPhaseBAmps.Foreground = System.Windows.Media.Brushes.White;
                                txtPhaseCAmps.Foreground = System.Windows.Media.Brushes.White;
                            }

                            // Reverse fault swaps phases A and C in both the text and the LEDs,
                            // and leaves B in place. For example, FaultAmpsPhaseA 120 and
                            // FaultAmpsPhaseC 80 show as 80 in the A box and 120 in the C box.
                            if (_clsData.ReverseFaultEnabled == true)
                            {
                                txtPhaseAAmps.Text = _clsData.FaultAmpsPhaseC.ToString();
                                txtPhaseBAmps.Text = _clsData.FaultAmpsPhaseB.ToString();
                                txtPhaseCAmps.Text = _clsData.FaultAmpsPhaseA.ToString();

                                ledPhaseA.IsActive = _clsData.PhaseCTripActive;
                                ledPhaseB.IsActive = _clsData.PhaseBTripActive;
                                ledPhaseC.IsActive = _clsData.PhaseATripActive;
                            }
                            else
                            {
                                txtPhaseAAmps.Text = _clsData.FaultAmpsPhaseA.ToString();
                                txtPhaseBAmps.Text = _clsData.FaultAmpsPhaseB.ToString();
                                txtPhaseCAmps.Text = _clsData.FaultAmpsPhaseC.ToString();

                                ledPhaseA.IsActive = _clsData.PhaseATripActive;
                                ledPhaseB.IsActive = _clsData.PhaseBTripActive;
                                ledPhaseC.IsActive = _clsData.PhaseCTripActive;
                            }
                        }
                        break;
                    default:
                        // The exception is caught below, so an unsupported type leaves the window
                        // open with empty values.
                        throw new Exception("frmFaultData - DisplayData: Invalid control type");
                        
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private void SetupForm()
        {
            // Totals the pixel heights of the rows that are dropped for single-phase types, so the
            // window can shrink by that much.
            int intResizeValue = 0;

            try
            {
                // The manual and remote trip indicators are hidden for every control type. The GFI
                // indicator stays visible for three-phase types.
                this.ledManualTrip.Visibility = Visibility.Hidden;
                this.lblManualTrip.Visibility = Visibility.Hidden;
                this.ledRemoteTrip.Visibility = Visibility.Hidden;
                this.lblRemoteTrip.Visibility = Visibility.Hidden;

                // Only the two single-phase types change the layout. Three-phase types keep the
                // full window and its height.
                if (_clsData.ControlType == clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI ||
                    _clsData.ControlType == clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2)
                {
                    // The heights are read before RemoveRange below deletes those rows.
                    // Convert.ToInt32 rounds each one to the nearest integer, so 30.4, 30.4 and
                    // 25.6 add up to 30 + 30 + 26 = 86.
                    intResizeValue = intResizeValue + Convert.ToInt32(this.grdPhaseContent.RowDefinitions[1].ActualHeight);
                    intResizeValue = intResizeValue + Convert.ToInt32(this.grdPhaseContent.RowDefinitions[2].ActualHeight);
                    intResizeValue = intResizeValue + Convert.ToInt32(this.grdTrip.RowDefinitions[2].ActualHeight);

                    this.lblPhase.Visibility = Visibility.Hidden;
                    this.lblTripped.Visibility = Visibility.Hidden;
                    this.bdrPhase.Visibility = Visibility.Hidden;
                    this.bdrTripped.Visibility = Visibility.Hidden;
                    this.bdrAmps.Visibility = Visibility.Hidden;
                    this.lblPhaseA.Visibility = Visibility.Visible;
                    this.lblPhaseB.Visibility = Visibility.Hidden;
                    this.lblPhaseC.Visibility = Visibility.Hidden;
                    this.txtPhaseBAmps.Visibility = Visibility.Hidden;
                    this.txtPhaseCAmps.Visibility = Visibility.Hidden;
                    this.ledPhaseA.Visibility = Visibility.Hidden;
                    this.ledPhaseB.Visibility = Visibility.Hidden;
                    this.ledPhaseC.Visibility = Visibility.Hidden;
                    // Removes phase rows 1 and 2. This throws if the grid has fewer than three row
                    // definitions, and the catch then logs it.
                    this.grdPhaseContent.RowDefinitions.RemoveRange(1, 2);
                    this.ledManualTrip.Visibility = Visibility.Hidden;
                    this.lblManualTrip.Visibility = Visibility.Hidden;
                    this.ledRemoteTrip.Visibility = Visibility.Hidden;
                    this.lblRemoteTrip.Visibility = Visibility.Hidden;
                    this.ledGFIFaultTrip.Visibility = Visibility.Hidden;
                    this.lblGFIFaultTrip.Visibility = Visibility.Hidden;
                    this.grdTrip.Visibility = Visibility.Hidden;

                    // Shrinks the window by the measured total, such as 86 pixels in the example
                    // above.
                    this.Height = this.Height - intResizeValue;

                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }
        #endregion
    }
}
