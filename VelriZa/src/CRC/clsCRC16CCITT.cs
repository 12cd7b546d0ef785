/*
 * Computes a 16-bit CRC over a byte buffer, most significant bit first, with the 0x1021
 * polynomial. The constructor fixes the starting register value and fills a 256-entry lookup
 * table. ComputeChecksum then folds the bytes through that table one at a time, and
 * ComputeChecksumBytes returns the same result as a two-byte array. Dispose drops the table, so
 * checksums over non-empty input need an instance that has not been disposed.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace VelriZa.CRC
{
    /// <summary>
    /// Computing Checksum CRC-16 (CCITT)
    /// </summary>
    [ComVisible(false)]
    public class clsCRC16CCITT : IDisposable
    {
        public enum InitialCRCValue { ZEROES = 0, NON_ZERO_1 = 0xffff, NON_ZERO_2 = 0x1D0F };
        private const ushort POLYNOMIAL = 0x1021;

        #region Member Variables
        private bool _blnDisposed = false;

        private ushort _usrtInitialValue = 0;
        /// <summary>
        /// Entry b holds what feeding byte b into a zero register produces; the constructor fills
        /// it.
        /// </summary>
        private ushort[] _usrtLookupTable;

        #endregion

        #region Constructor

        public clsCRC16CCITT(InitialCRCValue initialCRCValue)
        {
            ushort value = 0;
            ushort temp = 0;
            try
            {
                /*
                *  This routine allows initialization of previous CRC during
                *  the Constructor in case an application needs to restart the CRC
                *  operation due to unforeseen circumstances during the CRC computation
                */
                _usrtInitialValue = (ushort)initialCRCValue;

                //initialized the same regardless of the values of initVal
                _usrtLookupTable = new ushort[256];

                //iterate over all possible differences
                for (int byteValue = 0; byteValue < _usrtLookupTable.Length; ++byteValue)
                {
                    temp = 0;
                    // The byte goes in the top eight bits so the 0x8000 test reads its bits from
                    // the high end. For byteValue 1, temp stays 0 until the eighth pass, when bit
                    // 15 is set and temp becomes 0x1021, so table[1] is 0x1021.
                    value = (ushort)(byteValue << 8);
                    for (int bitValue = 0; bitValue < 8; bitValue++)
                    {
                        if (((temp ^ value) & 0x8000) != 0)
                        {
                            temp = (ushort)((temp << 1) ^ POLYNOMIAL);
                        }
                        else
                        {
                            temp <<= 1;
                        }

                        value = (ushort)(value << 1);
                    }

                    _usrtLookupTable[byteValue] = temp;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("clsCRC16CCITT - Constructor", ex);
            }
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_blnDisposed)
            {
                return;
            }

            _usrtLookupTable = null;

            _blnDisposed = true;
        }

        #endregion

        #region CRC CCITT

        public ushort ComputeChecksum(byte[] bytes, int length)
        {
            ushort previousCrcValue = 0;

            try
            {
                previousCrcValue = _usrtInitialValue;

                for (int i = 0; i < length; i++)
                {
                    // The register's high byte XOR the input byte picks the entry (always 0 to
                    // 255), and the low byte moves up; the ushort cast drops the bits shifted past
                    // 16. A length above bytes.Length fails inside the catch; a length of 0 or
                    // less returns the initial value.
                    previousCrcValue = (ushort)((previousCrcValue << 8) ^ _usrtLookupTable[(((previousCrcValue >> 8)) ^ (0xff & bytes[i]))]);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("clsCRC16CCITT - ComputeChecksum", ex);
            }

            return previousCrcValue;
        }

        public byte[] ComputeChecksumBytes(byte[] bytes, int length)
        {
            ushort crc = 0;
            try
            {
                crc = this.ComputeChecksum(bytes, length);
            }
            catch (Exception ex)
            {
                throw new Exception("clsCRC16CCITT - ComputeChecksumBytes", ex);
            }

            // BitConverter uses the machine's byte order, so 0x1021 becomes {0x21, 0x10} on
            // little-endian hardware.
            return BitConverter.GetBytes(crc);
        }

        #endregion
    }
}
