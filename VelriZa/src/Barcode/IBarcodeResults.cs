/*
 * Declares the COM-exposed contract for barcode results: most fields are clsBarcodeGroup objects,
 * while format, type and version use enums nested in clsBarcodeHandler.
 */
using System;
using System.Runtime.InteropServices;

namespace VelriZa.Barcode
    {
    /// <summary>
    /// Dual lets COM clients bind through the vtable or through IDispatch; registered clients
    /// depend on this fixed Guid.
    /// </summary>
    [ComVisible(true)]
    [Guid("79F2FCE2-749A-4119-BF76-72D8E284B0BF")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IBarcodeResults
        {
        clsBarcodeGroup CustomerPartNumber { get; set; }
        clsBarcodeGroup DateCode { get; set; }
        clsBarcodeHandler.BarcodeFormats Format { get; set; }
        clsBarcodeGroup ItemIDLevel1 { get; set; }
        clsBarcodeGroup ItemIDLevel2 { get; set; }
        clsBarcodeGroup Manufacturer { get; set; }
        clsBarcodeGroup ManufacturerPartNumber { get; set; }
        /// <summary>
        /// The only result exposed as a plain string rather than a clsBarcodeGroup.
        /// </summary>
        string PartNumber { get; set; }
        clsBarcodeGroup RevisionLevel { get; set; }
        clsBarcodeGroup SerialNumber { get; set; }
        clsBarcodeHandler.BarcodeTypes Type { get; set; }
        clsBarcodeHandler.BarcodeVersions Version { get; set; }
        clsBarcodeGroup VersionGroup { get; set; }
        clsBarcodeGroup WorkOrderNumber { get; set; }
    }
}
