using System;
using System.Collections.Generic;

/// <summary>
/// A namespace to house our custom classes that are used by the program.
/// </summary>
namespace ESetIII.Classes
{
    /// <summary>
    /// This class is used to handle firmware files.
    /// </summary>
    public class clsFirmware : IDisposable
    {
        /// <summary>
        /// This variable will hold our reference to the clsState class.
        /// </summary>
        private VelriZa.State.clsState _sfkState = null;

        /// <summary>
        /// This variable indicates whether or not this class has been disposed.
        /// </summary>
        private bool _blnDisposed = false;

        /// <summary>
        /// This variable holds the type of control we are dealing with.
        /// </summary>
        private BaseClasses.clsBRARIMEXBase.ControlTypes _typ = BaseClasses.clsBRARIMEXBase.ControlTypes.NONE;

        /// <summary>
        /// This list will hold all the non-hex data.
        /// </summary>
        private List<string> _lstData = null;

        /// <summary>
        /// This list will hold the hex data.
        /// </summary>
        private List<string> _lstHexData = null;

        /// <summary>
        /// This variable will hold the control type.
        /// </summary>
        private byte _bytControlType = 0;

        /// <summary>
        /// This variable will hold the total bytes.
        /// </summary>
        private int _intTotalBytes = 0;

        /// <summary>
        /// This constructor is used to initialize internal variables.
        /// </summary>
        /// <param name="sfkState">The VelriZa clsState object.</param>
        /// <param name="typ">The type of control we are dealing with.</param>
        /// <param name="strFilename">The file name to open.</param>
        public clsFirmware(ref VelriZa.State.clsState sfkState, BaseClasses.clsBRARIMEXBase.ControlTypes typ, string strFilename)
        {
            try
            {
                _sfkState = sfkState;
                _typ = typ;
                _strFilename = strFilename;
                _lstData = new List<string>();
                _lstHexData = new List<string>();
            }
            catch (Exception e)
            {
                //Write the exception to the event log.
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, e);

                //Process any errors that occur.
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, e);
            }
        }

        /// <summary>
        /// This variable holds the filename we are dealing with.
        /// </summary>
        private string _strFilename = string.Empty;

        /// <summary>
        /// This variable will hold the internal control type.
        /// </summary>
        protected BaseClasses.clsBRARIMEXBase.CONTROL_TYPES _typInternalControlType = BaseClasses.clsBRARIMEXBase.CONTROL_TYPES.UNKNOWN;

        /// <summary>
        /// This variable will hold the file version.
        /// </summary>
        private string _strFileVersion = string.Empty;

        /// <summary>
        /// This method will be used to destroy object.
        /// </summary>
        public void Dispose()
        {
            /**************************************************************************/
            //Cleanup
            /**************************************************************************/

            //Destroy object.
            Dispose(true);

            /**************************************************************************/
            //Class was disposed
            /**************************************************************************/

            //Suppress details.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// This will destroy objects contained in this class.
        /// </summary>
        /// <param name="disposing">A value indicating whether or not to dispose.</param>
        protected virtual void Dispose(bool disposing)
        {
            //Check if not already disposed
            if (!_blnDisposed)
            {
                //Clear items
                _lstData?.Clear();
                // The lists are set to null, so calling Open or ConvertData after Dispose throws.
                _lstData = null;
                _lstHexData?.Clear();
                _lstHexData = null;
                _sfkState = null;

                //Indicate class is disposed
                _blnDisposed = true;
            }
        }

        #region Parameter Properties

        /// <summary>
        /// This property will return the internal control type.
        /// </summary>
        public BaseClasses.clsBRARIMEXBase.CONTROL_TYPES ControlType
        {
            get { return _typInternalControlType; }
        }

        /// <summary>
        /// This property will return the filename.
        /// </summary>
        public string Filename
        {
            get { return _strFilename; }
        }

        /// <summary>
        /// This property will return the file version.
        /// </summary>
        public string FileVersion
        {
            get { return _strFileVersion; }
        }

        /// <summary>
        /// This property will return the total bytes contained in the hex file.
        /// </summary>
        public int TotalBytes
        {
            get { return _intTotalBytes; }
        }

        #endregion Parameter Properties

        /// <summary>
        /// A method to compute the checksum for the string parameter.
        /// </summary>
        /// <param name="str">The string representing the line to compute the checksum for.</param>
        /// <returns>A byte representing the checksum.</returns>
        private byte Checksum(string str)
        {
            byte bytResult = 0;     //This variable will hold the final result.

            try
            {
                //Sum all bytes except the checksum itself.
                for (int i = 0; i < str.Length - 1; i += 2)
                {
                    bytResult += byte.Parse(str.Substring(i, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                }

                //Next, two's complement the result.
                bytResult = (byte)(~bytResult + 1);
            }
            catch (Exception e)
            {
                //Write the exception to the event log.
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, e);

                //Rethrow the error.
                throw;
            }

            //Send the result back to the caller.
            return bytResult;
        }

        /// <summary>
        /// This method will create a list of strings for programming purposes.
        /// </summary>
        public bool ConvertData()
        {
            bool blnSuccess = false;        //This variable will be used to determine if this method was successful.
            string strData = string.Empty;  //This variable will hold the line contents
            int intLength = 0;              //This variable will hold the length of the bytes to program.
            int intAddress = 0;             //This variable will hold the address of the hex record.
            byte bytType = 0;               //This variable will hold the type of data in the hex record.
            string strIntelHexData = string.Empty;  //This variable will hold the data to be programmed.

            try
            {
                // The total is reset here, but _lstHexData is not cleared. Calling this a second
                // time therefore appends the records again while the total counts only the new
                // pass.
                _intTotalBytes = 0;

                // Index 0 is skipped because the first line of the file is a decimal control type
                // code, not a hex record.
                for (int i = 1; i < _lstData.Count; i++)
                {
                    //Get the line.
                    strData = _lstData[i];

                    //Remove the leading ":"
                    strData = strData.Substring(1, strData.Length - 1);

                    //Get the parts we need to check
                    intLength = int.Parse(strData.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                    intAddress = int.Parse(strData.Substring(2, 4), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                    bytType = byte.Parse(strData.Substring(6, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);

                    // Reading stops at the first record with zero length and zero address whose
                    // type is not 04. Later lines, such as the trailing version records, are never
                    // added for upload. Type 04 records are kept even with zero length and
                    // address.
                    if ((intLength == 0) && (intAddress == 0) && (bytType != 0x04))
                    {
                        break;
                    }
                    else
                    {
                        //Add ":" to the front.
                        strIntelHexData = "3A" + strData;

                        // The total counts bytes as sent, including the ':' byte, the header and
                        // the checksum. For example, ":0400000012345678E0" adds 10.
                        _intTotalBytes += strIntelHexData.Length / 2;

                        _lstHexData.Add(strIntelHexData);
                    }
                }

                blnSuccess = true;
            }
            catch (Exception e)
            {
                //Write the exception to the event log.
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, e);

                //Rethrow the error.
                throw;
            }

            return blnSuccess;
        }

        /// <summary>
        /// This method will return the array containing the intel hex data.
        /// </summary>
        /// <param name="intIndex">The zero based index into the array.</param>
        public string GetUploadData(int intIndex)
        {
            string strResult = string.Empty;    //This variable will hold the result.

            try
            {
                // An index at or past the end returns an empty string rather than throwing. A
                // negative index throws and is rethrown.
                if (intIndex < _lstHexData.Count)
                {
                    strResult = _lstHexData[intIndex];
                }
            }
            catch (Exception e)
            {
                //Write the exception to the event log.
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, e);

                //Rethrow the error.
                throw;
            }

            return strResult;
        }

        /// <summary>
        /// This method will return the specified line from the array of hex data.
        /// </summary>
        /// <param name="intLine">The line of data to return.  This is zero based.</param>
        /// <returns>The string representing the data in hex form.</returns>
        public string GetVersionData(int intLine)
        {
            string strResult = string.Empty;    //This variable will hold the result.
            string strtemp = string.Empty;      //This variable will hold the individual line before it is copied to the result variable.

            try
            {
                strResult = "3A";

                // Lines are counted back from the end of the file: intLine 0 reads the fourth line
                // from the end, and intLine 3 reads the last line. A value of 4 or more, or a file
                // too short, throws.
                strtemp = _lstData[_lstData.Count - (4 - intLine)];

                // The leading ':' is dropped and replaced by the "3A" prefix, the same way as for
                // the upload records.
                strResult += strtemp.Substring(1, strtemp.Length - 1);
            }
            catch (Exception e)
            {
                //Write the exception to the event log.
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, e);

                //Rethrow the error.
                throw;
            }

            return strResult;
        }

        /// <summary>
        /// This method will open the file and read its contents.
        /// </summary>
        public bool Open()
        {
            bool blnSuccess = false;        //This variable will be used to determine if this method was successful.
            clsLogging csLogging = clsLogging.Instance(ref _sfkState);  //This variable will hold our reference to the clsLogging object.
            string strData = string.Empty;  //This variable will read the line data into a string.

            try
            {
                //Log message.
                csLogging.LogMessage("clsFirmware - Open: Attempting to read contents of file: " + _strFilename + " ... ");

                if (System.IO.File.Exists(_strFilename))
                {
                    csLogging.LogMessage("clsFirmware: File: " + _strFilename + " was found ... ");

                    //Read the contents of the file.
                    csLogging.LogMessage("clsFirmware: Reading contents of file ... ");

                    using (System.IO.StreamReader objReader = new System.IO.StreamReader(_strFilename))
                    {
                        // Every line is kept as read, including the first control type line and
                        // any blank lines. A blank line after the first one makes Verify fail.
                        while ((strData = objReader.ReadLine()) != null)
                        {
                            _lstData.Add(strData);
                        }
                    }

                    //Verify the contents of the file.
                    if (Verify() && ReadFileVersion())
                    {
                        blnSuccess = true;
                    }
                }
                else
                {
                    csLogging.LogMessage("clsFirmware: File: " + _strFilename + " was not found ... ");
                }
            }
            catch (Exception e)
            {
                //Write the exception to the event log.
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, e);

                //Process any errors that occur.
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, e);
            }

            return blnSuccess;
        }

        /// <summary>
        /// This method will obtain the version in the contents of the file.
        /// </summary>
        private bool ReadFileVersion()
        {
            bool blnSuccess = false;        //This variable will be used to determine if this method was successful.
            string strData = string.Empty;  //This variable will hold the line to parse.
            byte bytHigh = 0;               //This variable will hold the high portion of the version.
            byte bytLow = 0;                //This variable will hold the low portion of the version.
            float fltVersion = 0;           //This variable will hold the version.
            clsLogging csLogging = clsLogging.Instance(ref _sfkState); //This variable will hold our reference to the clsLogging object.

            try
            {
                //Log activity.
                csLogging.LogMessage("clsFirmware - ReadFileVersion: Reading version of firmware ... ");

                // The version is read from the second to last line. The file must have at least
                // two lines.
                strData = _lstData[_lstData.Count - 2];

                // Character 9 is where the data starts after ':', the 2-digit length, the 4-digit
                // address and the 2-digit type. The first two data bytes are the major and minor
                // version.
                bytHigh = byte.Parse(strData.Substring(9, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                bytLow = byte.Parse(strData.Substring(11, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);

                // For example, bytes 0x02 and 0x05 give 2 * 100 + 5 = 205, then 2.05, shown as
                // "2.05". A minor byte of 100 or more carries over into the major part.
                fltVersion = (bytHigh * 100) + bytLow;

                fltVersion /= 100;

                // The formatted text uses the current culture's decimal separator.
                _strFileVersion = fltVersion.ToString("#0.00");

                //Log result.
                csLogging.LogMessage("clsFirmware - ReadFileVersion: Reading version was successful ... ");

                blnSuccess = true;
            }
            catch (Exception e)
            {
                //Log result.
                csLogging.LogMessage("clsFirmware - ReadFileVersion: Reading version failed ... ");

                //Write the exception to the event log.
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, e);

                //Process any errors that occur.
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, e);
            }

            return blnSuccess;
        }

        /// <summary>
        /// This method will verify that the content of the firmware is correct.
        /// </summary>
        private bool Verify()
        {
            bool blnSuccess = false;    //This variable will be used to determine if this method was successful.
            byte bytChecksum = 0;       //This variable will hold the checksum obtained from the parsed line.
            byte bytGenChecksum = 0;    //This variable will hold the generated checksum.
            clsLogging csLogging = clsLogging.Instance(ref _sfkState); //This variable will hold our reference to the clsLogging object.

            try
            {
                //Log activity.
                csLogging.LogMessage("clsFirmware - Verify: Verifying contents of file ... ");

                //Determine the file control type based on the first line of data.
                try
                {
                    // The first line is parsed as a decimal number, so the codes compared below
                    // are their decimal values written in hex. A value outside 0 to 255, or text
                    // that is not a number, goes to the catch block. A number that parses but
                    // matches no case leaves the type unchanged.
                    _bytControlType = byte.Parse(_lstData[0], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
                    if (_bytControlType == 0)
                    {
                        _typInternalControlType = BaseClasses.clsBRARIMEXBase.CONTROL_TYPES.PHASE_1;
                    }
                    else if (_bytControlType == 0x09)
                    {
                        _typInternalControlType = BaseClasses.clsBRARIMEXBase.CONTROL_TYPES.PHASE_3;
                    }
                    else if (_bytControlType == 0x14)
                    {
                        _typInternalControlType = BaseClasses.clsBRARIMEXBase.CONTROL_TYPES.PHASE_1_452;
                    }
                    else if (_bytControlType == 0x15)
                    {
                        _typInternalControlType = BaseClasses.clsBRARIMEXBase.CONTROL_TYPES.PHASE_3_452;
                    }
                    else if (_bytControlType == 0x16)
                    {
                        _typInternalControlType = BaseClasses.clsBRARIMEXBase.CONTROL_TYPES.PHASE_3_452_V2;
                    }
                    else if (_bytControlType == 0x1F)
                    {
                        _typInternalControlType = BaseClasses.clsBRARIMEXBase.CONTROL_TYPES.PHASE_3_452_GRN_TIME;
                    }
                    else if (_bytControlType == 0x20)
                    {
                        _typInternalControlType = BaseClasses.clsBRARIMEXBase.CONTROL_TYPES.PHASE_3_452_GRN_TIME_V2;
                    }
                    else if (_bytControlType == 0x29)
                    {
                        _typInternalControlType = BaseClasses.clsBRARIMEXBase.CONTROL_TYPES.PHASE_3_80_V3;
                    }
                    else if (_bytControlType == 0x2A)
                    {
                        _typInternalControlType = BaseClasses.clsBRARIMEXBase.CONTROL_TYPES.PHASE_3_INTERNAL_V3;
                    }
                }
                catch
                {
                    // The value 0xFF marks a first line that could not be parsed. Verification
                    // goes on, so an unknown type does not by itself fail the file.
                    _bytControlType = 0xFF;
                    _typInternalControlType = BaseClasses.clsBRARIMEXBase.CONTROL_TYPES.UNKNOWN;
                }


                for (int i = 1; i < _lstData.Count; i++)
                {
                    // The last two characters of the line are the stored checksum. Lines shorter
                    // than three characters throw, and the error is reported through the outer
                    // handler.
                    bytChecksum = byte.Parse(_lstData[i].Substring(_lstData[i].Length - 2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                    // The ':' and the stored checksum are removed before the remaining byte pairs
                    // are summed.
                    bytGenChecksum = Checksum(_lstData[i].Substring(1, _lstData[i].Length - 3));

                    if (bytChecksum != bytGenChecksum)
                    {
                        //Log activity.
                        csLogging.LogMessage("clsFirmware - Verify: Verifification failed ... ");

                        //Raise our own error to inform the user that a line of the file has an incorrect checksum.
                        throw new Exception("clsFirmware - Verify: Incorrect checksum found on line " + (i + 1).ToString() + "\r\n\r\n" +
                                    "Line: " + _lstData[i] + "\r\n\r\n" +
                                    "Checksum Received: " + bytChecksum.ToString("X") + "\r\n\r\n" +
                                    "Checksum Generated: " + bytGenChecksum.ToString("X"));
                    }
                }

                //Log result.
                csLogging.LogMessage("clsFirmware - Verify: Verifification was successful ... ");

                blnSuccess = true;
            }
            catch (Exception e)
            {
                //Write the exception to the event log.
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, e);

                //Process any errors that occur.  Do not shut down application.
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, e);
            }

            return blnSuccess;
        }
    }
}
