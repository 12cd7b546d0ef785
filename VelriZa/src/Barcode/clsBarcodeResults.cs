using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;

namespace VelriZa.Barcode
{
    /// <summary>
    /// The result of one scan, filled by clsBarcodeHandler.ProcessScan. Exposed to COM through
    /// IBarcodeResults; the extra groups below are not part of that interface.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("A4C7D2E9-3B58-4E1F-8D06-9F2B6C1A7E45")]
    public sealed class clsBarcodeResults : IBarcodeResults
    {
        #region Constructors
        /// <summary>
        /// Creates an empty result: the enums start at NONE and the list of unknown items is empty.
        /// </summary>
        public clsBarcodeResults()
        {
            this.UnknownDataItems = new StringCollection();
        }
        #endregion

        #region Public Properties (IBarcodeResults)
        public clsBarcodeGroup CustomerPartNumber { get; set; }
        public clsBarcodeGroup DateCode { get; set; }
        public clsBarcodeHandler.BarcodeFormats Format { get; set; }
        public clsBarcodeGroup ItemIDLevel1 { get; set; }
        public clsBarcodeGroup ItemIDLevel2 { get; set; }
        public clsBarcodeGroup Manufacturer { get; set; }
        public clsBarcodeGroup ManufacturerPartNumber { get; set; }
        public string PartNumber { get; set; }
        public clsBarcodeGroup RevisionLevel { get; set; }
        public clsBarcodeGroup SerialNumber { get; set; }
        public clsBarcodeHandler.BarcodeTypes Type { get; set; }
        public clsBarcodeHandler.BarcodeVersions Version { get; set; }
        public clsBarcodeGroup VersionGroup { get; set; }
        public clsBarcodeGroup WorkOrderNumber { get; set; }
        #endregion

        #region Public Properties (not exposed to COM)
        public clsBarcodeGroup ShippingBoxID { get; set; }
        public clsBarcodeGroup Location { get; set; }
        public clsBarcodeGroup Quantity { get; set; }
        public clsBarcodeGroup SerialNumberLevel2 { get; set; }
        public clsBarcodeGroup SoftwareVersion { get; set; }
        public clsBarcodeGroup MAC { get; set; }

        /// <summary>
        /// Data groups whose identifier the handler does not know, as scanned.
        /// </summary>
        public StringCollection UnknownDataItems { get; private set; }
        #endregion
    }
}
