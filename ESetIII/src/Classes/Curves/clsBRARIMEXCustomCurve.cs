using System;
using System.Configuration;
using System.Linq;
using System.Security.Principal;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using VelriZa.ErrorHandling;
using ESetIII.Classes.BaseClasses;

namespace ESetIII.Classes.Curves
{
    /// <summary>
    /// Custom curves are loaded from a configurable user folder, while fuse and relay curves come
    /// from the program folder.
    /// </summary>
    public sealed class clsBRARIMEXCustomCurve : clsBRARIMEXCurveBase
    {        
        #region Public Constructors
        public clsBRARIMEXCustomCurve(ref VelriZa.State.clsState sfkState) : base(ref sfkState) { }
        public clsBRARIMEXCustomCurve(clsBRARIMEXCurveBase cls) : base(cls) { }
        public clsBRARIMEXCustomCurve(clsBRARIMEXCustomCurve cls) : base(cls) { }
        #endregion

        #region Public Methods
        /// <summary>
        /// Loads the curve parameters based on the curve type, control type, and curve number from the 
        /// curve file. This will set curve attributes and curve data.
        /// </summary>
        /// <returns>True if curve was loaded sucessfully. False otherwise.</returns>        
        public override bool LoadCurveData()
        {
            // This is the full file path, not just a directory, once the file name has been
            // appended.
            string strDirectory = String.Empty;
            bool blnIsSuccessful = false;

            try
            {
                // Only CUSTOM curves use the configured directory. Other types fall back to the
                // CurveData folder next to the executable.
                if (_ctpCurveType == CurveTypes.CUSTOM)
                {
                    // If the "customCurvesDirectory" key is missing, the result is null and the
                    // Contains call below throws into the catch.
                    strDirectory = ConfigurationManager.AppSettings["customCurvesDirectory"];

                    // The CustomCurves path needs to be valid if it has a tilde
                    if (strDirectory.Contains("~"))
                        strDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + strDirectory.Substring(1, strDirectory.Length - 1);

                    // Both MVI control types share the "Model I" folder, and every other control
                    // uses "Model II".
                    if (_typControlType == clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI || _typControlType == clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI)
                        strDirectory += "\\Model I\\" + this._strFilename;
                    else
                        strDirectory += "\\Model II\\" + this._strFilename;
                }
                else
                {                                        
                    // The path is built from the running executable's folder, not the working
                    // directory.
                    strDirectory = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\CurveData";

                    // Is it a Fuse Curve? The _strFilename contains the file extension.
                    if (this._ctpCurveType == CurveTypes.FUSE)
                        strDirectory += "\\Fuse\\" + this._strFilename;
                    else // Relay
                        strDirectory += "\\Relay\\" + this._strFilename;
                }

                // The extension check ignores case. A ".crv" file is read as XML, and any other
                // extension is read as hex curve data.
                if (this._strFilename.ToLower().EndsWith(".crv"))
                    blnIsSuccessful = LoadXMLCurveData(strDirectory);
                else
                    blnIsSuccessful = LoadHEXCurveData(strDirectory);
            }
            catch (Exception ex)
            {
                // On any exception, the error is logged and reported, and the method returns
                // false.
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

            // Return 
            return blnIsSuccessful;
        }
        #endregion
    }
}
