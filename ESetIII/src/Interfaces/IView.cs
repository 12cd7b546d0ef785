/*
 * The callbacks a view implements; IView is the type that IController.AddObserver and
 * ITSGModel.AddObserver accept. Its members mostly mirror the model's NotifyObservers members,
 * delivering errors, messages, progress, settings, fault data, amp data and completion signals.
 */
namespace ESetIII.Interfaces
{
    public interface IView
    {
        void CloseProgressWindow();
        void DisplayCalibrationSettings(ESetIII.Classes.clsSettings cls);
        /// <summary>
        /// Progress windows open with a total byte count, and UpdateProgress then reports bytes
        /// processed against that total.
        /// </summary>
        void DisplayCurveProgressWindow(string strOperation, int intTotalBytes);
        void DisplayError(string strMessage);
        void DisplayFaultData(ESetIII.Classes.clsFaultData clsData);
        void DisplayFaultDataGrid(ESetIII.Classes.clsFaultDataGrid clsData);
        void DisplayFirmwareProgressWindow(string strOperation, string strFilename, int intTotalBytes);
        void DisplayFirmwareVersion(string strFirmwareVersion);
        void DisplayMessage(string strMessage);
        void DisplayStatusMessage(string strMessage);
        void FirmwareUploadComplete();
        void GetPasswordComplete(string strPassword);
        void ReceiveAmpData(ESetIII.Classes.clsAmpData cls);
        void ResetFaultCounterComplete();
        /// <summary>
        /// SetControlType delivers the model type together with the unit status in one call.
        /// </summary>
        void SetControlType(ESetIII.Classes.BaseClasses.clsBRARIMEXBase.ControlTypes typ, ESetIII.Classes.BaseClasses.clsBRARIMEXBase.UNIT_STATUS status);
        void SetPasswordComplete();
        void UpdateProgress(int intBytesProccessed);
        void WriteAmpCalibrationComplete();
        void WriteSettingsComplete();
    }
}
