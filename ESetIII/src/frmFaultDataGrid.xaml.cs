/*
 * A WPF dialog that lists several fault readings in a C1 FlexGrid and shows the trip flags of the
 * selected reading on LEDs. The constructor installs FaultGridCellFactory on the grid, stores the
 * state, resources and data, and hooks the Loaded, Closing, OK click and grid selection handlers.
 * On load, SetupForm sets localized column headers, and DisplayData binds the FaultData list, only
 * for the THREE_PHASE_V3 type, and selects the first row. Grid_SelectionChanged copies the
 * selected reading's flags onto the LEDs, and the cell factory sizes the header row to fit wrapped
 * header text.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Input;
using Gauges;
using ESetIII.Classes;
using ESetIII.Classes.BaseClasses;
using VelriZa.ErrorHandling;
using VelriZa.State;
using C1.WPF.FlexGrid;

namespace ESetIII
{
    /// <summary>
    /// Interaction logic for frmFaultDataGrid.xaml
    /// </summary>
    public partial class frmFaultDataGrid : Window
    {
        #region "Member Variables"

        // The shared framework state object
        private clsState _sfkState = null;

        /// <summary>
        /// Used only for the reverse-fault status text. Column headers come from
        /// Application.Current.Resources instead.
        /// </summary>
        protected clsResources _clsResources;

        // Has the object been disposed
        private Boolean _blnDisposed = false;

        // Is the form loading
        private Boolean _blnFormLoading = false;

        // private values
        private ESetIII.Classes.clsFaultDataGrid _clsData;

        #endregion
        #region "Constructors"
        /// <summary>
        /// Contructor
        /// </summary>
        public frmFaultDataGrid(ref clsState sfkState, ref clsResources clsResource, ESetIII.Classes.clsFaultDataGrid clsData)
        {
            try
            {
                _blnFormLoading = true;
                this.Cursor = Cursors.Wait;
                // Load the ui from the xaml file
                InitializeComponent();
                // The factory is installed before the window loads, so header cells created from
                // then on go through it.
                grdFaultGrid.CellFactory = new FaultGridCellFactory();
                // Store the object reference to the shared framework state object
                _sfkState = sfkState;
                _clsResources = clsResource;
                _clsData = clsData;
                // register events to handle during initialization
                this.Loaded += new RoutedEventHandler(Form_Loaded);
                this.Closing += new System.ComponentModel.CancelEventHandler(Form_Closing);
                this.btnOK.Click += new RoutedEventHandler(Button_Click);
                // Selection changes drive the LED panel and are the only way it gets updated.
                this.grdFaultGrid.SelectionChanged += new EventHandler<CellRangeEventArgs>(Grid_SelectionChanged);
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
                Button btnCaller = (Button)sender;
                String strButtonName = btnCaller.Name;
                switch (strButtonName)
                {
                    case "btnOK":
                        // close
                        DialogResult = true;
                        break;
                    default:
                        throw new Exception("Button_Click: Invalid Button Name");
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        void Grid_SelectionChanged(object sender, CellRangeEventArgs e)
        {
            try
            {
                // The cast assumes the grid rows are clsFaultDataType3 items. Any other type
                // throws, and the catch below logs it.
                clsFaultDataType3 item = (clsFaultDataType3)grdFaultGrid.SelectedItem;
                // With nothing selected, the LEDs keep whatever values they last showed.
                if (item != null)
                {
                    ledRemotePowerAvailable.IsActive = item.RemotePowerAvailable;
                    ledPhasesReversed.IsActive = item.PhasesReversed;
                    ledInstantaneousPhaseTrip.IsActive = item.OvercurrentInstantaneousTrip;
                    ledInstantaneousGFITrip.IsActive = item.InstantaneousGFITrip;
                    ledRemoteTrip.IsActive = item.RemoteTripActive;
                    ledFaultedPhaseATrip.IsActive = item.PhaseATripActive;
                    ledFaultedPhaseBTrip.IsActive = item.PhaseBTripActive;
                    ledFaultedPhaseCTrip.IsActive = item.PhaseCTripActive;
                    ledGFITrip.IsActive = item.GFITripActive;
                    ledManualTrip.IsActive = item.ManualTripActive;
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
                // Headers are set before the data is bound.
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
            this.Closing -= new System.ComponentModel.CancelEventHandler(Form_Closing);
            this.btnOK.Click -= new RoutedEventHandler(Button_Click);

            // if the DialogResult has not been set assume that they user has cancelled
            if (this.DialogResult == null)
            {
                // A null result means the window was closed without OK, so it is reported as a
                // cancel.
                this.DialogResult = false;
            }

            // flag that we have been disposed
            _blnDisposed = true;
        }
        #endregion
        #region "Public methods"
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
                if (_clsData.ReverseFaultEnabled == true)
                {
                    lblStatus.Content = _clsResources.FindResourceString("StatusMessage:ReverseFaultActive");
                }
                else
                {
                    lblStatus.Content = "";
                }

                // This grid view supports only THREE_PHASE_V3. Other types throw, and the grid
                // stays empty.
                if (_clsData.ControlType == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3)
                {
                    grdFaultGrid.ItemsSource = _clsData.FaultData;
                    // The count guard avoids selecting row 0 in an empty list. An empty list
                    // leaves no selection, and the LEDs stay at their defaults.
                    if (_clsData.FaultData.Count > 0)
                    {
                        this.grdFaultGrid.SelectedIndex = 0;
                    }
                }
                else
                {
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
            try
            {
                // This needs at least seven columns, or an index error occurs. A missing resource
                // key yields a null header, and a non-string resource makes the cast throw.
                grdFaultGrid.Columns[0].Header = (string)Application.Current.Resources["FaultData:lblReadingNumber"];
                grdFaultGrid.Columns[1].Header = (string)Application.Current.Resources["FaultData:lblFaultCounter"];
                grdFaultGrid.Columns[2].Header = (string)Application.Current.Resources["FaultData:lblAFaultAmps"];
                grdFaultGrid.Columns[3].Header = (string)Application.Current.Resources["FaultData:lblBFaultAmps"];
                grdFaultGrid.Columns[4].Header = (string)Application.Current.Resources["FaultData:lblCFaultAmps"];
                grdFaultGrid.Columns[5].Header = (string)Application.Current.Resources["FaultData:lblGroundFaultAmps"];
                grdFaultGrid.Columns[6].Header = (string)Application.Current.Resources["FaultData:lblOtherTrips"];
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }
        #endregion
    }

    /// <summary>
    /// Resizes the column header row so wrapped header text fits.
    /// </summary>
    public class FaultGridCellFactory : CellFactory
    {
        /// <summary>
        /// The grid is captured from the first header created. Only the most recently created
        /// wrapping header's TextBlock is kept, so every LayoutUpdated event sizes the row from
        /// that one block.
        /// </summary>
        private C1FlexGrid mainGrid;
        private TextBlock updatedTextBlock;

        public override void CreateColumnHeaderContent(C1FlexGrid grid, System.Windows.Controls.Border bdr, CellRange rng)
        {
            base.CreateColumnHeaderContent(grid, bdr, rng);

            if (mainGrid == null)
                mainGrid = grid;

            // Only columns with header wrapping turned on get their height tracked.
            if (grid.Columns[rng.Column].HeaderTextWrapping == true)
            {
                updatedTextBlock = bdr.Child as TextBlock;
                (bdr.Child as TextBlock).LayoutUpdated += new EventHandler(MyCellFactory_LayoutUpdated);
            }
        }

        private void MyCellFactory_LayoutUpdated(object sender, EventArgs e)
        {
            // An empty header text is skipped. Otherwise header row 0 takes the rendered height of
            // the tracked text block.
            if(updatedTextBlock.Text != "")
                mainGrid.ColumnHeaders.Rows[0].Height = updatedTextBlock.ActualHeight;
        }
    }
}
