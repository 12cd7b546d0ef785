/*
 * Runs the main window's firmware upload, checks the form before saving, asks for the controller
 * password, and pauses or resumes communication on power events. All of these use the fields this
 * partial class shares: _Controller, _clsFirmware, _clsResources, _sfkState and the state and
 * command flags. UploadFirmware goes from the file dialog to building the firmware object, opening
 * it, checking its control type and comparing versions, then hands the object to
 * _Controller.UploadFirmware. Every path that stops before that call ends in one shared cleanup
 * block. Exceptions in UploadFirmware and VerifyPassword are written to the event log and passed
 * to the error handler rather than rethrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;

using System.Windows.Controls.Primitives;


using System.IO.Ports;
using System.IO;

using System.Diagnostics;

using Microsoft.Win32;


using System.Security.Principal;


using Xceed.Wpf.Toolkit;

using ESetIII.Interfaces;
using ESetIII.Classes;
using ESetIII.Classes.BaseClasses;
using VelriZa.Logging;
using VelriZa.ErrorHandling;

using System.Runtime.InteropServices.ComTypes;

using MessageBox = System.Windows.MessageBox;



namespace ESetIII
{
    /// <summary>
    ///     Interaction logic for frmMain.xaml
    /// </summary>
    public partial class frmMain : Window, IView
    {
        #region Private Methods

        /// <summary>
        ///     This method prompts for a firmware file and uploads it to the controller
        /// </summary>
        private void UploadFirmware()
        {
            ESetIII.Classes.clsLogging clsLogging = ESetIII.Classes.clsLogging.Instance(ref _sfkState); ;
            // blnFile is the abort flag: each branch that does not start the upload sets it, and
            // the block at the end of the try uses it to undo the setup.
            bool blnFile = false;

            try
            {
                // The command and the window controls are disabled first, so a second upload
                // cannot start while the dialog and the confirmation prompts are open.
                _blnUploadFirmwareCanExecute = false;

                HandleControls(false);

                //prompt for the firmware file
                clsLogging.LogMessage("frmMain - UploadFirmware: Prompting user for firmware file ... ");
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.Title = "Select firmware file";
                dlg.DefaultExt = ".firmware";
                dlg.Filter = "Firmware files (.firmware)|*.firmware";
                // The dialog opens in the folder that holds the running executable.
                dlg.InitialDirectory = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

                // ShowDialog returns a nullable bool, so a cancelled or closed dialog takes the
                // else branch and counts as an abort.
                if (dlg.ShowDialog() == true)
                {
                    clsLogging.LogMessage("frmMain - UploadFirmware: Create firmware object ... ");
                    // The firmware object is stored in the field, so the cleanup block can dispose
                    // of it even when Open or the control type check fails afterwards.
                    _clsFirmware = new ESetIII.Classes.clsFirmware(ref _sfkState, _Controller.GetModelType(), dlg.FileName);

                    clsLogging.LogMessage("frmMain - UploadFirmware: Opening firmware file ... ");
                    if (_clsFirmware.Open())
                    {
                        clsLogging.LogMessage("frmMain - UploadFirmware: Open of firmware file was successful ... ");

                        clsLogging.LogMessage("frmMain - UploadFirmware: Verifying that the firmware control type is supported ... ");
                        // The control type read from the file must be supported by the
                        // controller's model before any version comparison is made.
                        if (_Controller.VerifyControlTypeSupport(_clsFirmware.ControlType))
                        {
                            clsLogging.LogMessage("frmMain - UploadFirmware: Verify of control type was successful ... ");

                            //if control type is different than the one connected to, prompt the user
                            if ((_Controller.GetUnitStatus() == ESetIII.Classes.BaseClasses.clsBRARIMEXBase.UNIT_STATUS.OK) && (_Controller.GetInternalControlType() != _clsFirmware.ControlType))
                            {
                                if (MessageBox.Show(this,
                                                    _clsResources.FindResourceString("MessageBoxMessage:ControlTypesConfirm"),
                                                    _clsResources.FindResourceString("MessageBoxTitle:ConfirmFirmwareUpload"),
                                                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                                {
                                    clsLogging.LogMessage("frmMain - UploadFirmware: User cancelled upload ... ");
                                    blnFile = true;
                                }
                            }

                            if (!blnFile)
                            {
                                //if the file version is not newer than the controller's firmware, prompt the user
                                if ((float.Parse(_clsFirmware.FileVersion, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) > float.Parse(_Controller.GetFirmware(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture)) ||
                                   ((float.Parse(_clsFirmware.FileVersion, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) < float.Parse(_Controller.GetFirmware(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture)) &&
                                    (MessageBox.Show(this,
                                                     _clsResources.FindResourceString("MessageBoxMessage:NewerFirmwareConfirm").Replace("FIRMWARE_VERSION", _Controller.GetFirmware()).Replace("FILE_NAME", _clsFirmware.FileVersion),
                                                     _clsResources.FindResourceString("MessageBoxTitle:ConfirmFirmwareUpload"),
                                                     MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)) ||
                                   ((float.Parse(_clsFirmware.FileVersion, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) == float.Parse(_Controller.GetFirmware(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture)) &&
                                   (MessageBox.Show(this,
                                                    _clsResources.FindResourceString("MessageBoxMessage:SameFirmwareConfirm").Replace("FIRMWARE_VERSION", _Controller.GetFirmware()),
                                                    _clsResources.FindResourceString("MessageBoxTitle:ConfirmFirmwareUpload"),
                                                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)))
                                {
                                    // The communicating flag is set before the upload call; on
                                    // this path the controls and the command flag are left
                                    // disabled by this method.
                                    _blnCommunicating = true;
                                    _Controller.UploadFirmware(_clsFirmware);
                                }
                                else
                                {
                                    clsLogging.LogMessage("frmMain - UploadFirmware: User cancelled upload ... ");
                                    blnFile = true;
                                }
                            }
                        }
                        else
                        {
                            clsLogging.LogMessage("frmMain - UploadFirmware: Verify of control type failed ... ");
                            blnFile = true;
                        }
                    }
                    else
                    {
                        clsLogging.LogMessage("frmMain - UploadFirmware: Open of firmware file failed ... ");
                        blnFile = true;
                    }
                }
                else
                {
                    blnFile = true;
                }

                if (blnFile)
                {
                    // Reached on every abort path: dialog cancelled, open failed, control type
                    // unsupported, or the user said No to either prompt.
                    clsLogging.LogMessage("frmMain - UploadFirmware: Upload firmware cancelled");

                    // Disposes of and clears the firmware object, so no half-set-up firmware
                    // object stays in the field after an abort.
                    if (_clsFirmware != null)
                    {
                        _clsFirmware.Dispose();
                        _clsFirmware = null;
                    }

                    MessageBox.Show(this,
                                    _clsResources.FindResourceString("MessageBoxMessage:UploadAborted"),
                                    _clsResources.FindResourceString("MessageBoxTitle:UploadAborted"),
                                    MessageBoxButton.OK, MessageBoxImage.Hand);

                    // Puts the controller back to the model held in _typCurrent before the window
                    // returns to its idle state.
                    _Controller.SetModel(_typCurrent);

                    // The state goes back to STATE_NONE and the command, communicating flag and
                    // controls are restored in the reverse of the setup above.
                    _steState = STATE.STATE_NONE;
                    _blnUploadFirmwareCanExecute = true;
                    _blnCommunicating = false;

                    HandleControls(true);
                }
            }
            catch (Exception e)
            {
                // write error to event log
                clsEventLog.WriteError(ref _sfkState, e, string.Empty);
                // let Error Handling do it's work
                clsErrorHandling.HandleErrors(ref _sfkState, e, string.Empty);
            }
        }

        /// <summary>
        ///     This method will validate the fields on the form before it is saved.
        /// </summary>
        /// <returns>
        ///     The validate.
        /// </returns>
        private bool Validate()
        {
            // Returns false after showing one validation message; the else-if means only the first
            // failing check is reported.
            bool blnValid = true;
            ESetIII.Classes.clsSettings clsSettings = null;

            // The settings are built fresh from BuildSettings, so the checks look at the current
            // curve selections.
            clsSettings = BuildSettings();

            //if no curve is selected, user needs to select a valid curve
            if (clsSettings.CurveName == _clsResources.FindResourceString("Constant:None"))
            {
                blnValid = false;
                MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:InvalidCustomCurve"), _clsResources.FindResourceString("MessageBoxTitle:ValidationError"), MessageBoxButton.OK, MessageBoxImage.Hand);
                cboCurve.Focus();
            }

            //if ground curve upload is enabled and no ground curve is selected, user needs to select a valid curve
            else if ((clsSettings.GFICurveName == _clsResources.FindResourceString("Constant:None")) && (clsSettings.UploadGroundCurve))
            {
                blnValid = false;
                MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:InvalidCustomCurve"), _clsResources.FindResourceString("MessageBoxTitle:ValidationError"), MessageBoxButton.OK, MessageBoxImage.Hand);
                // Both failures show the same message and put focus on cboCurve.
                cboCurve.Focus();
            }

            return blnValid;
        }

        /// <summary>
        ///     This method prompts controller for password if set
        /// </summary>
        /// <param name="strPassword">
        ///     The str password.
        /// </param>
        /// <returns>
        ///     The verify password.
        /// </returns>
        private bool VerifyPassword(string strPassword)
        {
            // Starts false, so a wrong password, a cancelled prompt or an exception all return
            // false.
            bool blnPassword = false;
            ESetIII.Classes.clsLogging clsLogging = ESetIII.Classes.clsLogging.Instance(ref _sfkState);
            
            try
            {
                //if password is set, prompt user to enter password
                if (strPassword != string.Empty)
                {
                    clsLogging.LogMessage("frmMain - VerifyPassword: Password is set ... ");

                    // The main window is hidden while the modal password prompt is open.
                    Hide();

                    _frmPasswordPrompt = new frmPasswordPrompt(ref _sfkState, ref _clsResources);

                    clsLogging.LogMessage("frmMain - VerifyPassword: Prompting user for password ... ");
                    _frmPasswordPrompt.ShowDialog();

                    // DialogResult is true only when the user accepted the prompt; false or null
                    // is handled as a cancel and only logged.
                    if (_frmPasswordPrompt.DialogResult == true)
                    {
                        // The entered text must match the stored password exactly, using ordinal
                        // string comparison, which is case-sensitive.
                        if (_frmPasswordPrompt.Password != strPassword)
                        {
                            MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:PasswordIncorrect"), _clsResources.FindResourceString("MessageBoxTitle:ValidationError"), MessageBoxButton.OK, MessageBoxImage.Hand);
                            clsLogging.LogMessage("frmMain - VerifyPassword: Incorrect password was enetered");
                            this.Focus();
                        }
                        else
                        {
                            blnPassword = true;
                        }
                    }
                    else
                    {
                        clsLogging.LogMessage("VerifyPassword: User cancelled password prompt");
                    }

                    // The window is shown again after the prompt on both the accept and the cancel
                    // path.
                    Show();
                }
                else
                {
                    blnPassword = true;
                }
            }
            catch (Exception e)
            {
                // write error to event log
                clsEventLog.WriteError(ref _sfkState, e, string.Empty);
                // let Error Handling do it's work
                clsErrorHandling.HandleErrors(ref _sfkState, e, string.Empty);
            }

            return blnPassword;
        }

        /// <summary>
        ///     This method will handle power modes such as suspend and resume.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The e.
        /// </param>
        protected void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            // Resume restarts controller communications and Suspend stops them; any other power
            // mode, such as a status change, is ignored.
            switch (e.Mode)
            {
                case Microsoft.Win32.PowerModes.Resume:
                    _Controller.StartCommunications();
                    break;
                case Microsoft.Win32.PowerModes.Suspend:
                    _Controller.StopCommunications();
                    break;
            }
        }

        #endregion
    }
}
