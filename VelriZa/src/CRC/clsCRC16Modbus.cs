using System;
using System.Text;
using System.Runtime.InteropServices;

namespace VelriZa.CRC
{
    /// <summary>
    /// Computing Checksum CRC-16/MODBUS
    /// </summary>
    [ComVisible(false)]
    public class clsCRC16Modbus : IDisposable
    {
        #region Enums
        public enum InitialCRCValue { ZEROES = 0, NON_ZERO_1 = 0xffff, NON_ZERO_2 = 0x1D0F };
        #endregion

        #region Constants
        /// <summary>
        /// 0xA001 is 0x8005 bit-reversed, matching the right-shifting, LSB-first loop below.
        /// </summary>
        private const ushort POLYNOMIAL = 0xA001; // indicates crc16 polynomial or x16 + x15 + x2 + 1  
        #endregion

        #region Member Variables
        private bool _blnDisposed = false;
        private ushort _usrtInitialValue = 0;
        #endregion

        #region Constructor
        /// <summary>
        /// Every ComputeChecksum call restarts from this value, so CRCs cannot be continued across
        /// calls. Standard CRC-16/MODBUS starts from NON_ZERO_1 (0xFFFF).
        /// </summary>
        public clsCRC16Modbus(InitialCRCValue initialCRCValue)
        {
            try
            {
                /*
                * This routine allows initialization of previous CRC during
                * the Constructor in case an application needs to restart the CRC
                * operation due to unforeseen circumstances during the CRC computation
                */
                _usrtInitialValue = (ushort)initialCRCValue;
            }
            catch (Exception ex)
            {
                throw new Exception("clsCRC16Modbus - Constructor", ex);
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
			// There is nothing to release, and the instance still computes after Dispose.
			_blnDisposed = true;
		}
		#endregion

		#region CRC Modbus
		public ushort ComputeChecksum(byte[] bytes, int length)
        {
            ushort previousCrcValue = 0;

            try
            {
                previousCrcValue = _usrtInitialValue;

                // Only the first length bytes are read. A length beyond the array throws, and 0 or
                // less returns the initial value.
                for (int i = 0; i < length; i++)
                {
                    // The data byte enters at the low end because bits leave to the right.
                    previousCrcValue ^= (ushort)bytes[i];
                    for (int j = 8; j != 0; j--) //iterates through 8-bits of data 
                    {
                        if ((previousCrcValue & 0x0001) != 0)//if the last place in the CRC is 1
                        {
                            previousCrcValue >>= 1; //we move the crc by one place
                            previousCrcValue ^= POLYNOMIAL; // and XOR it with the polynomial
                        }
                        else
                            previousCrcValue >>= 1;// or we just move the crc one place ahead.
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("clsCRC16Modbus - ComputeChecksum", ex);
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
                throw new Exception("clsCRC16Modbus - ComputeChecksumBytes", ex);
            }

            // On little-endian platforms the low byte comes first, the order Modbus sends its CRC
            // in.
            return BitConverter.GetBytes(crc);
        }
        #endregion
    }
}
