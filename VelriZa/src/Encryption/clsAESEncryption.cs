/*
 * Encrypts and decrypts strings with AES in CBC mode with PKCS7 padding, using a key and IV held
 * as byte arrays. The constructors or the string properties set those arrays, and EncryptText and
 * DecryptText check that both are 16 bytes before each use. Clear text travels as UTF-16 bytes and
 * ciphertext as Base64. Text from one instance decrypts only under the same key and IV. Dispose
 * clears both arrays, and after that either method fails.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.InteropServices;


namespace VelriZa.Encryption
{
    /// <summary>
    /// Encryption: AES 128 bit.
    /// </summary>
    [ComVisible(false)]
    public class clsAESEncryption : IDisposable
    {
        #region Member Variables

        /// <summary>
        /// IV is always 16 length string.
        /// </summary>
        const string IV = "IV_PLACEHOLDER16";

        /// <summary>
        /// Key is always 16 length string.
        /// </summary>
        public const string KEY = "KEYPLACEHOLDER16";

        private bool _blnDisposed = false;

        private byte[] _bytInitializationVector;
        private byte[] _bytKey;

        #endregion

        #region Constructor

        /// <summary>
        /// The default strings come to 16 bytes only while every character takes one byte in UTF-8;
        /// wider characters fail the length checks later.
        /// </summary>
        public clsAESEncryption()
        {
            //Default IV and KEY
            _bytInitializationVector = Encoding.UTF8.GetBytes(IV);
            _bytKey = Encoding.UTF8.GetBytes(KEY);
        }

        public clsAESEncryption(string initializationVector, string key)
        {
            _bytInitializationVector = Encoding.UTF8.GetBytes(initializationVector);
            _bytKey = Encoding.UTF8.GetBytes(key);
        }

        public clsAESEncryption(byte[] initializationVector, byte[] key)
        {
            // The arrays are kept by reference, so changes the caller later makes to them reach
            // this instance.
            _bytInitializationVector = initializationVector;
            _bytKey = key;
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

            // After this, the Length checks in both methods throw NullReferenceException.
            _bytInitializationVector = null;
            _bytKey = null;

            _blnDisposed = true;
        }

        #endregion

        #region Properties

        public string InitializationVector
        {
            // Bytes set through the byte-array constructor that are not valid UTF-8 come back
            // altered, and will not survive a round trip through the setter.
            get { return Encoding.UTF8.GetString(_bytInitializationVector); }
            set { _bytInitializationVector = Encoding.UTF8.GetBytes(value); }
        }

        public string Key
        {
            get { return Encoding.UTF8.GetString(_bytKey); }
            set { _bytKey = Encoding.UTF8.GetBytes(value); }
        }

        #endregion

        #region Encryption and Decryption - AES 128 bit

        public string DecryptText(string encryptedText)
        {
            string strDecryptedText = string.Empty;
            byte[] bytEncryptedBuffer = null;

            try
            {
                if (_bytInitializationVector.Length == 16)
                {
                    if (_bytKey.Length == 16)
                    {
                        // Malformed Base64 raises FormatException, which the catch rethrows
                        // unchanged.
                        bytEncryptedBuffer = Convert.FromBase64String(encryptedText);

                        using (Aes aesAlgorithm = Aes.Create())
                        {
                            aesAlgorithm.KeySize = 128;
                            aesAlgorithm.BlockSize = 128;
                            aesAlgorithm.Key = _bytKey;
                            aesAlgorithm.IV = _bytInitializationVector;
                            aesAlgorithm.Mode = CipherMode.CBC;
                            aesAlgorithm.Padding = PaddingMode.PKCS7;

                            using (MemoryStream ms = new MemoryStream())
                            {
                                using (CryptoStream cs = new CryptoStream(ms, aesAlgorithm.CreateDecryptor(), CryptoStreamMode.Write))
                                {
                                    cs.Write(bytEncryptedBuffer, 0, bytEncryptedBuffer.Length);
                                    // Closing flushes the final block and strips the padding;
                                    // reading ms before this would miss the last block.
                                    // MemoryStream.ToArray still works after the CryptoStream has
                                    // closed ms.
                                    cs.Close();
                                }

                                // Encoding.Unicode matches EncryptText. A wrong key usually ends
                                // in a CryptographicException on the padding rather than in wrong
                                // text.
                                strDecryptedText = Encoding.Unicode.GetString(ms.ToArray());
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("DecryptText: Length of Key is not the expected length of 16.");
                    }
                }
                else
                {
                    throw new Exception("DecryptText: Length of Initialization Vector is not the expected length of 16.");
                }
            }
            catch (Exception e)
            {
                throw;
            }

            return strDecryptedText;
        }

        public string EncryptText(string clearText)
        {
            string strEncryptedText = string.Empty;
            byte[] bytClearTextBuffer = null;

            try
            {
                if (_bytInitializationVector.Length == 16)
                {
                    if (_bytKey.Length == 16)
                    {
                        // UTF-16 gives two bytes per character, and PKCS7 then pads up to the next
                        // multiple of 16, always adding at least one byte. So "abc" (6 bytes)
                        // becomes 16 cipher bytes and 24 Base64 characters, and 8 characters (16
                        // bytes) become 32 bytes and 44 characters. A null clearText throws
                        // ArgumentNullException here.
                        bytClearTextBuffer = Encoding.Unicode.GetBytes(clearText);

                        using (Aes aesAlgorithm = Aes.Create())
                        {
                            aesAlgorithm.KeySize = 128;
                            aesAlgorithm.BlockSize = 128;
                            aesAlgorithm.Key = _bytKey;
                            // The IV does not change between calls, so the same text under the
                            // same key always gives the same Base64 output.
                            aesAlgorithm.IV = _bytInitializationVector;
                            aesAlgorithm.Mode = CipherMode.CBC;
                            aesAlgorithm.Padding = PaddingMode.PKCS7;

                            using (MemoryStream ms = new MemoryStream())
                            {
                                using (CryptoStream cs = new CryptoStream(ms, aesAlgorithm.CreateEncryptor(), CryptoStreamMode.Write))
                                {
                                    cs.Write(bytClearTextBuffer, 0, bytClearTextBuffer.Length);
                                    cs.Close();
                                }

                                strEncryptedText = Convert.ToBase64String(ms.ToArray());
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("EncryptText: Length of Key is not the expected length of 16.");
                    }
                }
                else
                {
                    throw new Exception("EncryptText: Length of Initialization Vector is not the expected length of 16.");
                }
            }
            catch (Exception e)
            {
                throw;
            }

            return strEncryptedText;
        }

        #endregion
    }
}
