using System;
using System.Runtime.InteropServices;

namespace VelriZa.Barcode
{
    /// <summary>
    /// One data element of a scanned barcode: its data identifier and the text after it.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("6B1E3C52-7A0D-4F2E-9C41-2D8F5A7E1B30")]
    public sealed class clsBarcodeGroup
    {
        #region Constructors
        /// <summary>
        /// Creates an empty group; the handler sets DataID and Data afterwards.
        /// </summary>
        public clsBarcodeGroup()
        {
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// The data identifier ("P", "1P", "12D", "Y", "S" ...), or "" for a plain 1-D V1.0 scan.
        /// </summary>
        public string DataID { get; set; }

        /// <summary>
        /// The text after the data identifier.
        /// </summary>
        public string Data { get; set; }
        #endregion
    }
}
