/*
 * The model side of an observer arrangement. It keeps the curves (AddCurve, SetCurves, GetCurves,
 * NewCurveNumber), runs device reads and writes (amps, calibration, fault data, firmware,
 * password) and reports back through the NotifyObservers members. All of those except
 * NotifyObserversCloseProgress take one object argument, the void(object) shape of
 * System.Threading.WaitCallback. Many of them line up by name with IView members, for example
 * NotifyObserversReadAmpDataComplete and ReceiveAmpData.
 */
namespace ESetIII.Interfaces
{
    public interface ITSGModel
    {
        void AbortFirmwareUpload();
        /// <summary>
        /// AddCurve reports success as a bool, while SetCurves replaces the curves from an
        /// ArrayList and returns nothing.
        /// </summary>
        bool AddCurve(ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase curve);
        void AddObserver(ESetIII.Interfaces.IView observer);
        ESetIII.Classes.BaseClasses.clsControlSettings GetControlDefaultSettings(ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes type);
        /// <summary>
        /// GetControlType returns the same ControlTypes enum as IController.GetModelType.
        /// </summary>
        ESetIII.Classes.BaseClasses.clsBRARIMEXBase.ControlTypes GetControlType();
        System.Collections.ArrayList GetCurves(ESetIII.Classes.BaseClasses.clsControlSetting.SettingTypes typ);
        ESetIII.Classes.clsSettings GetLegacyValues(string strCurveName, ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes typ);
        /// <summary>
        /// NewCurveNumber returns an int, the type of clsCurvePoint.Number.
        /// </summary>
        int NewCurveNumber();
        void NotifyObservers(object objStateInfo);
        /// <summary>
        /// This is the only notification that takes no state argument.
        /// </summary>
        void NotifyObserversCloseProgress();
        void NotifyObserversDisplayCurveProgress(object objStateInfo);
        void NotifyObserversDisplayError(object objStateInfo);
        void NotifyObserversDisplayFirmware(object objStateInfo);
        void NotifyObserversDisplayFirmwareProgress(object objStateInfo);
        void NotifyObserversFirmwareUploadComplete(object objStateInfo);
        void NotifyObserversGetPasswordComplete(object objStateInfo);
        void NotifyObserversDisplayGroundCurveProgress(object objStateInfo);
        void NotifyObserversReadAmpDataComplete(object objStateInfo);
        void NotifyObserversReadFaultDataComplete(object objStateInfo);
        void NotifyObserversResetFaultCounterComplete(object objStateInfo);
        void NotifyObserversReadSettingsComplete(object objStateInfo);
        void NotifyObserversSetPasswordComplete(object objStateInfo);
        void NotifyObserversUpdateProgress(object objStateInfo);
        void NotifyObserversWriteAmpCalibrationComplete(object objStateInfo);
        void NotifyObserversWriteSettingsComplete(object objStateInfo);
        void ReadAmps();
        void ReadAmpCalibration();
        void ReadCalibrationSettings();
        void ReadFaultData();
        void ReadFirmwareVersion();
        void ReadPassword();
        void RemoveObserver(ESetIII.Interfaces.IView observer);
        void ResetFaultCounter();
        ESetIII.Classes.clsSettings RetrieveUserSetting();
        void SetCurves(System.Collections.ArrayList aryCurves);
        bool SetLegacyValues(ESetIII.Classes.clsSettings cls, string strCurveName);
        void SetReverseFault(bool blnEnabled);
        void StoreUserSettings(ESetIII.Classes.clsSettings cls);
        void UploadFirmware(ESetIII.Classes.clsFirmware cls);
        /// <summary>
        /// WriteAmpCalibration takes the same phase and byte parameters as
        /// IController.SetAmpCalibration.
        /// </summary>
        void WriteAmpCalibration(ESetIII.Classes.BaseClasses.clsBRARIMEXBase.CALIBRATIONS phase, byte bytValue);
        void WriteCalibrationSettings(ESetIII.Classes.clsSettings cls);
        void WritePassword(string strPassword);
    }
}
