/*
 * Runs a modal dialog where the user turns password use on or off and types a password twice. The
 * caller seeds it through the Password setter before showing it. Form_Loaded copies that state
 * into the check box and the two boxes, and the check box handlers enable or clear the boxes. OK
 * runs VerifyData, stores the result in _strPassword and _blnUsePassword, and closes with
 * DialogResult true. Cancel or closing the window yields false, and Form_Closing detaches each
 * handler the constructor attached and marks the form Disposed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VelriZa.ErrorHandling;
using VelriZa.State;
using ESetIII.Classes;

namespace ESetIII
{
    public partial class frmSetPassword : Window
    {
        private clsState _sfkState;
        protected clsResources _clsResources;
        private string _strPassword;
        private bool _blnDisposed;
        private bool _blnFormLoading;
        /// <summary>
        /// True when a password is in force: set by a non-empty Password assignment before the form
        /// shows, and replaced by the check box state when OK passes validation.
        /// </summary>
        private bool _blnUsePassword;

        public frmSetPassword(ref clsState sfkState, ref clsResources clsResource)
        {
            _strPassword = string.Empty;

            try
            {
                _blnFormLoading = true;
                // The wait cursor stays until the finally block in Form_Loaded restores the arrow.
                Cursor = Cursors.Wait;
                InitializeComponent();
                _sfkState = sfkState;
                _clsResources = clsResource;
                /**********************************************/
                /*  Event Handler Connections                 */
                /**********************************************/
                Loaded += Form_Loaded;
                Closing += Form_Closing;
                btnOK.Click += Button_Click;
                btnCancel.Click += Button_Click;
                chkUsePassword.Checked += CheckBox_Checked;
                chkUsePassword.Unchecked += CheckBox_Unchecked;
                /**********************************************/
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }
        /**********************************************/
        /*  Event Handlers                            */
        /**********************************************/
        protected void Button_Click(object sender, EventArgs e)
        {

            try
            {
                // Dispatches on the control's Name, so renaming either button in the markup sends
                // its click to the default branch, which throws and is logged.
                switch (((Button)sender).Name)
                {
                    case "btnOK":
                        if (VerifyData())
                        {
                            // Stored only after validation; if the box is unchecked,
                            // CheckBox_Unchecked has already cleared the entry box, so Password
                            // becomes empty and password use is turned off.
                            _blnUsePassword = (bool)chkUsePassword.IsChecked;
                            _strPassword = txtPasswordEnter.Password;
                            // Setting DialogResult on a modal WPF window closes it and makes
                            // ShowDialog return this value.
                            DialogResult = true;
                        }
                        break;
                    case "btnCancel":
                        DialogResult = false;
                        break;
                    default:
                        throw new Exception("Button_Click: Invalid Button Name");
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

        }
        protected void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (((CheckBox)sender).Name == "chkUsePassword")
                {
                    // Both boxes follow the check box, and focus moves to the first box so the
                    // user can type at once.
                    txtPasswordEnter.IsEnabled = (bool)chkUsePassword.IsChecked;
                    txtPasswordConfirm.IsEnabled = (bool)chkUsePassword.IsChecked;
                    txtPasswordEnter.Focus();
                }
                else
                {
                    throw new Exception("CheckBox_Checked: Invalid CheckBox Name");
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }
        protected void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (((CheckBox)sender).Name == "chkUsePassword")
                {
                    txtPasswordEnter.IsEnabled = (bool)chkUsePassword.IsChecked;
                    txtPasswordConfirm.IsEnabled = (bool)chkUsePassword.IsChecked;
                    // Clearing both boxes means a password typed before unchecking is not kept if
                    // the box is checked again.
                    txtPasswordEnter.Password = string.Empty;
                    txtPasswordConfirm.Password = string.Empty;
                }
                else
                {
                    throw new Exception("CheckBox_Unchecked: Invalid CheckBox Name");
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }
        protected void Form_Loaded(object sender, EventArgs e)
        {
            try
            {
                // When _blnUsePassword is true, setting IsChecked here fires CheckBox_Checked,
                // which enables the boxes and focuses the entry box before the stored password is
                // copied in.
                chkUsePassword.IsChecked = _blnUsePassword;
                txtPasswordEnter.IsEnabled = _blnUsePassword;
                txtPasswordConfirm.IsEnabled = _blnUsePassword;
                if (_blnUsePassword)
                {
                    txtPasswordEnter.Password = _strPassword;
                    txtPasswordConfirm.Password = _strPassword;
                    // Selects the prefilled text so that typing replaces it.
                    txtPasswordEnter.SelectAll();
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
            finally
            {
                Cursor = Cursors.Arrow;
                _blnFormLoading = false;
            }
        }
        protected void Form_Closing(object sender, CancelEventArgs e)
        {
            // Undoes each subscription made in the constructor.
            Loaded -= Form_Loaded;
            Closing -= Form_Closing;
            btnOK.Click -= Button_Click;
            btnCancel.Click -= Button_Click;
            chkUsePassword.Checked -= CheckBox_Checked;
            chkUsePassword.Unchecked -= CheckBox_Unchecked;
            // Null means the window was closed without OK or Cancel, such as from the title bar;
            // the caller then sees false.
            if (DialogResult == null)
            {
                DialogResult = false;
            }
            _blnDisposed = true;
        }
        /**********************************************/
        /*  Public Properties                              */
        /**********************************************/
        public bool Disposed
        {
            get { return _blnDisposed; }
        }
        public string Password
        {
            get { return _strPassword; }
            set
            {
                // An empty string is ignored, so assigning it neither clears a stored password nor
                // turns password use off.
                if (value != string.Empty)
                {
                    _strPassword = value;
                    _blnUsePassword = true;
                }
            }
        }
        /**********************************************/
        /*  Private Procedures                      */
        /**********************************************/
        private bool VerifyData()
        {
            // Checks run in this order: empty entry box, empty confirm box, either box not exactly
            // 8 characters, then a mismatch. For example, "abc12345" against "abc1234" fails on
            // length, and "abc12345" against "abc12346" fails on the match check.
            bool blnResult = true;

            try
            {
                if ((bool)chkUsePassword.IsChecked)
                {
                    if (txtPasswordEnter.Password.Length == 0)
                    {
                        blnResult = false;
                        MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:PasswordEmpty"), _clsResources.FindResourceString("MessageBoxTitle:ValidationError")
                            , MessageBoxButton.OK, MessageBoxImage.Warning);
                        txtPasswordEnter.Focus();
                    }
                    // blnResult guards each later check, so only one message is shown per OK.
                    if (blnResult && txtPasswordConfirm.Password.Length == 0)
                    {
                        blnResult = false;
                        MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:PasswordEmpty"), _clsResources.FindResourceString("MessageBoxTitle:ValidationError")
                            , MessageBoxButton.OK, MessageBoxImage.Warning);
                        txtPasswordConfirm.Focus();
                        txtPasswordConfirm.SelectAll();
                    }
                    if (blnResult)
                    {
                        if (txtPasswordEnter.Password.Length != 8 || txtPasswordConfirm.Password.Length != 8)
                        {
                            blnResult = false;
                            MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:PasswordLength"), _clsResources.FindResourceString("MessageBoxTitle:ValidationError")
                                , MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    if (blnResult && txtPasswordEnter.Password != txtPasswordConfirm.Password)
                    {
                        blnResult = false;
                        MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:PasswordMatch"), _clsResources.FindResourceString("MessageBoxTitle:ValidationError")
                            , MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                else
                {
                    // With the box unchecked, OK is refused with the empty-password message unless
                    // a password was in force when the form opened; in that case unchecking turns
                    // password use off.
                    if ((bool)!chkUsePassword.IsChecked && !_blnUsePassword)
                    {
                        blnResult = false;
                        MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:PasswordEmpty"), _clsResources.FindResourceString("MessageBoxTitle:ValidationError")
                            , MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

            // Returns true if no check failed; an exception during the checks is logged and leaves
            // the value as it stood.
            return blnResult;

        }
    }
}
