/*
 * The operations a view calls on the controller: starting and stopping communication, choosing and
 * detecting the control model, loading and saving user settings and curves, calibration, firmware
 * upload, fault data and the unit password. Views register through AddObserver as IView. Several
 * requests return void, such as GetUnitPassword, ReadAmps and ResetFaultCounter, while IView
 * declares matching completion members (GetPasswordComplete, ReceiveAmpData,
 * ResetFaultCounterComplete).
 */
namespace ESetIII.Interfaces
{
    public interface IController
    {
        void AbortFirmwareUpload();
        /// <summary>
        /// AddObserver and RemovObserver take the same IView type and form a pair.
        /// </summary>
        void AddObserver(ESetIII.Interfaces.IView observer);
        void AquireCalibrationSettings();
        void AutoDetectControlType();
        void ClearUserSettingFile();
        /// <summary>
        /// FileCheck takes a file name and returns a string rather than a bool.
        /// </summary>
        string FileCheck(string strFilename);
        ESetIII.Classes.BaseClasses.clsControlSettings GetControlDefaultSettings(ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes type);
        System.Collections.ArrayList GetCurves(ESetIII.Classes.BaseClasses.clsControlSetting.SettingTypes typ);
        ESetIII.Classes.clsComboBoxData GetDisplayData(ESetIII.Classes.clsController.DataTypes typ);
        string GetFirmware();
        /// <summary>
        /// GetInternalControlType returns the CONTROL_TYPES enum, which is a different type from
        /// the ControlTypes enum returned by GetModelType.
        /// </summary>
        ESetIII.Classes.BaseClasses.clsBRARIMEXBase.CONTROL_TYPES GetInternalControlType();
        ESetIII.Classes.clsSettings GetLegacyValues(string strCurveName, ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes typ);
        ESetIII.Classes.BaseClasses.clsBRARIMEXBase GetModel();
        ESetIII.Classes.BaseClasses.clsBRARIMEXBase.ControlTypes GetModelType();
        ESetIII.Classes.BaseClasses.clsPortSettings GetPortSettings();
        void GetUnitPassword();
        ESetIII.Classes.BaseClasses.clsBRARIMEXBase.UNIT_STATUS GetUnitStatus();
        string GetUserSettingFile();
        ESetIII.Classes.clsDefinitions.SettingsStatus LoadSettings(string strFile);
        /// <summary>
        /// One overload takes no argument and one takes an explicit file path; the same split
        /// applies to SaveUserSettings.
        /// </summary>
        ESetIII.Classes.clsSettings LoadUserSettings();
        ESetIII.Classes.clsSettings LoadUserSettings(string strFile);
        void ReadAmps();
        void ReadAmpCalibration();
        void RemovObserver(ESetIII.Interfaces.IView observer);
        void ResetFaultCounter();
        ESetIII.Classes.clsSettings RetrieveUserSetting();
        bool SaveCurve(ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase curve);
        void SaveSelectedCurves(System.Collections.ArrayList aryCurves);
        bool SaveUserSettings(ESetIII.Classes.clsSettings cls, string strFile);
        bool SaveUserSettings(ESetIII.Classes.clsSettings cls);
        void SetAmpCalibration(ESetIII.Classes.BaseClasses.clsBRARIMEXBase.CALIBRATIONS phase, byte bytValue);
        void SetInternalModel();
        void SetLegacyValues(ESetIII.Classes.clsSettings cls, string strCurveName);
        void SetModel(ESetIII.Classes.BaseClasses.clsBRARIMEXBase.ControlTypes typ);
        void SetPortSettings(ESetIII.Classes.BaseClasses.clsPortSettings portSettings);
        void SetReverseFault(bool blnEnabled);
        /// <summary>
        /// Because cls is passed by ref, an implementation can replace the caller's clsResources
        /// variable, not just change its contents.
        /// </summary>
        void SetResources(ref ESetIII.Classes.clsResources cls);
        void SetUnitPassword(string strPassword);
        void StartCommunications();
        void StopCommunications();
        void StoreUserSettings(ESetIII.Classes.clsSettings cls);
        /// <summary>
        /// The void(object) signature matches System.Threading.WaitCallback, so it can be queued as
        /// a background work item.
        /// </summary>
        void UploadCalibrationSettings(object objStateInfo);
        void UploadFirmware(ESetIII.Classes.clsFirmware cls);
        bool VerifyControlTypeSupport(ESetIII.Classes.BaseClasses.clsBRARIMEXBase.CONTROL_TYPES typ);
        void ViewFaultData();
        void ViewFirmware();
    }
}
