/*
 * Checks the two CRC-16 classes and clsAESEncryption. The CRCs use a non-zero start value on the
 * nine ASCII digits, and each is read both as a number and as its two-byte form. The AES tests
 * check a known ciphertext both ways, a wrong key, and the messages for a key or vector of the
 * wrong length.
 */
using System;
using System.Security.Cryptography;
using System.Text;

using VelriZa.CRC;
using VelriZa.Encryption;
using Xunit;

namespace VelriZa.Tests
{
    /// <summary>
    /// CRC-16 (CCITT and Modbus) against the standard check values, and AES text encryption.
    /// </summary>
    public class ChecksumTests
    {
        /// <summary>
        /// The ASCII digits 1 to 9.
        /// </summary>
        private static readonly byte[] _bytCheck = Encoding.ASCII.GetBytes("123456789");

        [Fact]
        public void CRC16CCITT_CheckValue_LowByteFirst()
        {
            using (clsCRC16CCITT clsCRC = new clsCRC16CCITT(clsCRC16CCITT.InitialCRCValue.NON_ZERO_1))
            {
                Assert.Equal(0x29B1, clsCRC.ComputeChecksum(_bytCheck, _bytCheck.Length));
                // CCITT bytes come low byte first, so 0x29B1 gives B1 then 29.
                Assert.Equal(new byte[] { 0xB1, 0x29 }, clsCRC.ComputeChecksumBytes(_bytCheck, _bytCheck.Length));
            }
        }

        [Fact]
        public void CRC16Modbus_CheckValue_WireOrder()
        {
            using (clsCRC16Modbus clsCRC = new clsCRC16Modbus(clsCRC16Modbus.InitialCRCValue.NON_ZERO_1))
            {
                Assert.Equal(0x4B37, clsCRC.ComputeChecksum(_bytCheck, _bytCheck.Length));
                // Modbus bytes also come low byte first, so 0x4B37 gives 37 then 4B.
                Assert.Equal(new byte[] { 0x37, 0x4B }, clsCRC.ComputeChecksumBytes(_bytCheck, _bytCheck.Length));
            }
        }

        [Fact]
        public void AES_KnownCiphertext_BothWays()
        {
            // AES-128-CBC of the UTF-16LE text, PKCS7 padded, as openssl enc gives it.
            using (clsAESEncryption clsAES = new clsAESEncryption("FEDCBA9876543210", "0123456789ABCDEF"))
            {
                // The first constructor argument is the initialization vector and the second the
                // key, as in the calls below. The same text must always give this ciphertext.
                Assert.Equal("SA53nq8Jw+mAY4/WI3viTSjV4wOFJuS0KAynijOPkiM=", clsAES.EncryptText("Serial 000123"));
                Assert.Equal("Serial 000123", clsAES.DecryptText("SA53nq8Jw+mAY4/WI3viTSjV4wOFJuS0KAynijOPkiM="));
            }
        }

        [Fact]
        public void AES_WrongKeyOrLength_Throws()
        {
            // Only the key differs in the next call, because the default instance's vector is
            // reused.
            clsAESEncryption clsDefault = new clsAESEncryption();
            string strCipher = clsDefault.EncryptText("secret");

            // ThrowsAny accepts any exception derived from CryptographicException.
            Assert.ThrowsAny<CryptographicException>(() => new clsAESEncryption(clsDefault.InitializationVector, "WRONGKEYWRONGKEY").DecryptText(strCipher));

            // A key of the wrong length is caught by EncryptText with its own message.
            Exception ex = Assert.Throws<Exception>(() => new clsAESEncryption(clsDefault.InitializationVector, "SHORTKEY").EncryptText("secret"));
            Assert.Equal("EncryptText: Length of Key is not the expected length of 16.", ex.Message);
            // A vector of the wrong length is caught by DecryptText, against the expected 16.
            ex = Assert.Throws<Exception>(() => new clsAESEncryption("IV", clsAESEncryption.KEY).DecryptText(strCipher));
            Assert.Equal("DecryptText: Length of Initialization Vector is not the expected length of 16.", ex.Message);
        }
    }
}
