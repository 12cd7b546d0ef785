using System;
using System.Text;

using VelriZa.Barcode;
using VelriZa.CRC;
using VelriZa.Encryption;

namespace VelriZa.Example
{
    /// <summary>
    /// Shows the portable parts of VelriZa as a caller uses them: CRC-16 checksums, AES text
    /// encryption and barcode parsing.
    /// </summary>
    internal static class Program
    {
        #region Methods

        /// <summary>
        /// Runs the three demonstrations and prints their results.
        /// </summary>
        private static void Main()
        {
            ShowChecksums();
            ShowEncryption();
            ShowBarcode();
        }

        /// <summary>
        /// CRC-16/CCITT (0xFFFF start) and CRC-16/MODBUS of the standard check string.
        /// </summary>
        private static void ShowChecksums()
        {
            byte[] bytBuffer = Encoding.ASCII.GetBytes("123456789");

            using (clsCRC16CCITT clsCCITT = new clsCRC16CCITT(clsCRC16CCITT.InitialCRCValue.NON_ZERO_1))
            {
                Console.WriteLine("CRC-16/CCITT  of \"123456789\": 0x{0:X4}", clsCCITT.ComputeChecksum(bytBuffer, bytBuffer.Length));
            }

            using (clsCRC16Modbus clsModbus = new clsCRC16Modbus(clsCRC16Modbus.InitialCRCValue.NON_ZERO_1))
            {
                byte[] bytCRC = clsModbus.ComputeChecksumBytes(bytBuffer, bytBuffer.Length);
                Console.WriteLine("CRC-16/MODBUS of \"123456789\": 0x{0:X4} (wire bytes {1})", clsModbus.ComputeChecksum(bytBuffer, bytBuffer.Length), BitConverter.ToString(bytCRC));
            }
        }

        /// <summary>
        /// Encrypts a line with the default key and IV and decrypts it again.
        /// </summary>
        private static void ShowEncryption()
        {
            using (clsAESEncryption clsAES = new clsAESEncryption())
            {
                string strCipherText = clsAES.EncryptText("Serial 000123, calibrated");
                Console.WriteLine("AES encrypted: " + strCipherText);
                Console.WriteLine("AES decrypted: " + clsAES.DecryptText(strCipherText));
            }
        }

        /// <summary>
        /// Parses a 2-D version 2.0 scan and prints the groups it holds.
        /// </summary>
        private static void ShowBarcode()
        {
            clsBarcodeHandler clsHandler = new clsBarcodeHandler();
            clsBarcodeResults clsResults = clsHandler.ProcessScan("[)>▲05↔P12345↔1PMFG-77↔S000123↔12D20240315↔Q10▲♦");

            Console.WriteLine("Barcode: " + clsHandler.OriginalScan);
            Console.WriteLine("  Type {0}, version {1}, format {2}", clsHandler.GetEnumStringValue(clsResults.Type), clsHandler.GetEnumStringValue(clsResults.Version), clsHandler.GetEnumStringValue(clsResults.Format));
            PrintGroup("Customer part", clsResults.CustomerPartNumber);
            PrintGroup("Manufacturer part", clsResults.ManufacturerPartNumber);
            PrintGroup("Serial number", clsResults.SerialNumber);
            PrintGroup("Date code", clsResults.DateCode);
            PrintGroup("Quantity", clsResults.Quantity);
        }

        /// <summary>
        /// Prints one data element as identifier and value.
        /// </summary>
        private static void PrintGroup(string strLabel, clsBarcodeGroup clsGroup)
        {
            Console.WriteLine("  {0,-18} [{1}] {2}", strLabel + ":", clsGroup.DataID, clsGroup.Data);
        }

        #endregion
    }
}
