/*
 * Declares a dual COM interface, callable both early-bound and through IDispatch, for parsing
 * barcode scans, building barcode content and reading back results.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;

namespace VelriZa.Barcode
{
    /// <summary>
    /// COM interface of clsBarcodeHandler: its public instance members.
    /// </summary>
    [ComVisible(true)]
    [Guid("D83F5B61-0C2A-4A97-B5E4-71C9E2F08D3A")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IBarcodeHandler
    {
        string GenerateBarcodeContent(int barcodeType, int barcodeVersion, NameValueCollection data);
        NameValueCollection GetDataIdentifiers();
        /// <summary>
        /// The example program passes a result's Type, Version and Format here to print them as
        /// text.
        /// </summary>
        string GetEnumStringValue(Enum enumeration);
        bool IsTwoDimensional(string scan);
        clsBarcodeResults ProcessScan(string scan);
        clsBarcodeResults Results { get; }
        /// <summary>
        /// The example program reads this after ProcessScan to print the scan as it was given.
        /// </summary>
        string OriginalScan { get; }
    }
}
