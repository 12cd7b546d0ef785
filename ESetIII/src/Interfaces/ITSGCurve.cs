/*
 * The contract for one curve's data: load, save and clear it, and exchange its legacy values as
 * clsSettings.
 */
namespace ESetIII.Interfaces
{
    public interface ITSGCurve
    {
        void ClearCurveData();
        ESetIII.Classes.clsSettings GetLegacyValues();
        bool LoadCurveData();
        bool SaveCurveData();
        bool SetLegacyValues(ESetIII.Classes.clsSettings cls);
    }
}
