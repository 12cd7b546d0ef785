using System;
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
    /// Fuse curves are always read from CurveData\Fuse beside the executable, whatever the control
    /// type.
    /// </summary>
    public sealed class clsBRARIMEXFuseCurve : clsBRARIMEXCurveBase
    {
        #region Public Constructors
        public clsBRARIMEXFuseCurve(ref VelriZa.State.clsState sfkState) : base(ref sfkState) { }
        public clsBRARIMEXFuseCurve(clsBRARIMEXCurveBase cls) : base(cls) { }
        public clsBRARIMEXFuseCurve(clsBRARIMEXFuseCurve cls) : base(cls) { }
        #endregion

        #region Public Methods
        /// <summary>
        /// Loads the curve parameters based on the curve type, control type, and curve number from the 
        /// curve file. This will set curve attributes and curve data.
        /// </summary>
        /// <returns>True if curve was loaded sucessfully. False otherwise.</returns>        
        public override bool LoadCurveData()
        {
            // This is the full file path once the file name is appended.
            string strDirectory = String.Empty;
            bool blnIsSuccessful = false;

            try
            {
                // Full path!
                strDirectory = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\CurveData\\Fuse\\" + this._strFilename;

                // The extension check ignores case. A ".crv" file is read as XML, and anything
                // else is read as hex curve data.
                if (this._strFilename.ToLower().EndsWith(".crv"))
                    blnIsSuccessful = LoadXMLCurveData(strDirectory);
                else
                    blnIsSuccessful = LoadHEXCurveData(strDirectory);
            }
            catch (Exception ex)
            {
                // Failures are logged and shown through the error handler, and the method then
                // returns false.
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

            // Return 
            return blnIsSuccessful;
        }
        #endregion
    }
}
