using System;

/// <summary>
/// A namespace to help organize this project.
/// </summary>
namespace ESetIII.Classes
{
    /// <summary>
    /// This class manages fault data for a type 3 control.
    /// </summary>
    public sealed class clsFaultDataType3
    {
        /// <summary>
        /// This is a reference to our clsState object.
        /// </summary>
        private VelriZa.State.clsState _sfkState = null;

        /// <summary>
        /// This variable will hold the type of control we are dealing with.
        /// </summary>
        private BaseClasses.clsBRARIMEXBase.ControlTypes _typ = BaseClasses.clsBRARIMEXBase.ControlTypes.NONE;

        /// <summary>
        /// This variable indicates whether or not the checksum is valid.
        /// </summary>
        private bool _blnChecksumIsValid = false;

        /// <summary>
        /// This variable will hold the fault counter value.
        /// </summary>
        private int _intFaultCounter = 0;

        /// <summary>
        /// This variable will hold phase A fault amps.
        /// </summary>
        private int _intFaultAmpsPhaseA = 0;

        /// <summary>
        /// This variable will hold phase B fault amps.
        /// </summary>
        private int _intFaultAmpsPhaseB = 0;

        /// <summary>
        /// This variable will hold phase C fault amps.
        /// </summary>
        private int _intFaultAmpsPhaseC = 0;

        /// <summary>
        /// This variable will hold GFI fault amps.
        /// </summary>
        private int _intFaultAmpsGFI = 0;

        /// <summary>
        /// This variable will hold the value indicating if the reverse fault is enabled.
        /// </summary>
        private bool _blnReverseFaultEnabled = false;

        /// <summary>
        /// A method to initialize class level variables.
        /// </summary>
        /// <param name="sfkState">The clsState object.</param>
        /// <param name="typ">The type of control we are dealing with.</param>
        /// <param name="intFaultIdx">The zero based index for this fault data.</param>
        /// <param name="bytData">The data containing the fault.</param>
        /// <param name="blnReverseFaultEnabled">A value indicating if the reverse fault is enabled.</param>
        public clsFaultDataType3(ref VelriZa.State.clsState sfkState, BaseClasses.clsBRARIMEXBase.ControlTypes typ, int intFaultIdx, byte[] bytData, bool blnReverseFaultEnabled)
        {
            // If an exception is raised, it is logged and handled here rather than thrown. The
            // object is still created, and ChecksumIsValid stays false unless the comparison was
            // reached.
            try
            {
                _sfkState = sfkState;
                _typ = typ;
                // The reading number is one based for display, while intFaultIdx is zero based.
                _intReadingNumber = intFaultIdx + 1;

                // Each fault entry is a fixed 13-byte slot, so entry N starts at byte N * 13. For
                // example, index 2 starts at offset 26 and its checksum is at offset 38. bytData
                // must hold at least (intFaultIdx + 1) * 13 bytes. A shorter array throws an index
                // exception, which is caught below, and the fields read so far keep their values.
                int intIdx = intFaultIdx * clsFaultDataGrid.FAULT_DATA_SIZE_TYPE_3;

                // The two status bytes come first and are kept raw, because the trip and flag
                // properties decode their bits on each read.
                _bytFaultStatus[0] = bytData[intIdx + 0];
                _bytFaultStatus[1] = bytData[intIdx + 1];
                // Multi-byte values are little endian, with the low byte first. For example, bytes
                // 0x34 then 0x12 give 0x12 * 256 + 0x34 = 4660. Each value therefore ranges from 0
                // to 65535 and is never negative.
                _intFaultCounter = (bytData[intIdx + 3] * 256) + bytData[intIdx + 2];
                _intFaultAmpsPhaseA = (bytData[intIdx + 5] * 256) + bytData[intIdx + 4];
                _intFaultAmpsPhaseB = (bytData[intIdx + 7] * 256) + bytData[intIdx + 6];
                _intFaultAmpsPhaseC = (bytData[intIdx + 9] * 256) + bytData[intIdx + 8];
                _intFaultAmpsGFI = (bytData[intIdx + 11] * 256) + bytData[intIdx + 10];
                _blnReverseFaultEnabled = blnReverseFaultEnabled;

                //Compute the checksum.
                uint uintSum = 0;

                // The sum covers the first 12 bytes of the slot and leaves out the last byte,
                // which is the stored checksum.
                for (int i = intIdx; i < intIdx + clsFaultDataGrid.FAULT_DATA_SIZE_TYPE_3 - 1; i++)
                {
                    uintSum += bytData[i];
                }

                // The checksum is the plain byte sum modulo 256, with no complement. For example,
                // bytes that sum to 0x1A3 need a stored checksum of 0xA3. An all-zero slot sums to
                // 0 and so passes.
                _blnChecksumIsValid = ((uintSum % 256) == bytData[intIdx + clsFaultDataGrid.FAULT_DATA_SIZE_TYPE_3 - 1]);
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
        /// This is a byte array that holds the fault status.
        /// </summary>
        private byte[] _bytFaultStatus = new byte[2];

        /// <summary>
        /// This variable will hold the reading number.
        /// </summary>
        private int _intReadingNumber = -1;

        /// <summary>
        /// This property gets the value indicating if the checksum is valid.
        /// </summary>
        public bool ChecksumIsValid
        {
            get { return _blnChecksumIsValid; }
        }

        /// <summary>
        /// This property gets the control type.
        /// </summary>
        public BaseClasses.clsBRARIMEXBase.ControlTypes ControlType
        {
            get { return _typ; }
        }

        /// <summary>
        /// This property gets fault amps phase A.
        /// </summary>
        public int FaultAmpsPhaseA
        {
            get { return _intFaultAmpsPhaseA; }
        }

        /// <summary>
        /// This property gets fault amps phase B.
        /// </summary>
        public int FaultAmpsPhaseB
        {
            get { return _intFaultAmpsPhaseB; }
        }

        /// <summary>
        /// This property gets fault amps phase C.
        /// </summary>
        public int FaultAmpsPhaseC
        {
            get { return _intFaultAmpsPhaseC; }
        }

        /// <summary>
        /// This property gets fault amps GFI.
        /// </summary>
        public int FaultAmpsGFI
        {
            get { return _intFaultAmpsGFI; }
        }

        /// <summary>
        /// This property gets fault counter.
        /// </summary>
        public int FaultCounter
        {
            get { return _intFaultCounter; }
        }

        /// <summary>
        /// This property gets the fault data.
        /// </summary>
        public byte[] FaultData
        {
            // This returns the internal two-byte status array itself, so changes a caller makes to
            // it change what every flag property reports.
            get { return _bytFaultStatus; }
        }

        /// <summary>
        /// This property gets the value indicating if the fault status is invalid.
        /// </summary>
        public bool FaultStatusInvalid
        {
            // Bit 0x20 of the second status byte marks the status as valid. When that bit is
            // clear, this property returns true.
            get { return !((_bytFaultStatus[1] & 0x20) == 0x20); }
        }

        /// <summary>
        /// This property gets the value to indicate if the GFI trip is active.
        /// </summary>
        public bool GFITripActive
        {
            // The first status byte holds these trip flags: 0x01 manual, 0x02 GFI, 0x04 to 0x10
            // phases A to C, 0x20 remote power, 0x40 remote trip, 0x80 overcurrent instantaneous.
            get { return (_bytFaultStatus[0x00] & 0x02) == 0x02; }
        }

        /// <summary>
        /// This property gets the value to indicate if an instantaneous GFI trip is active.
        /// </summary>
        public bool InstantaneousGFITrip
        {
            // In the second status byte, 0x01 means phases reversed, 0x02 means instantaneous GFI
            // trip, and 0x20 means the status is valid.
            get { return ((_bytFaultStatus[1] & 0x02) == 0x02); }
        }

        /// <summary>
        /// This property indicates whether or not the overcurrent instantaneous trip flag was set.
        /// </summary>
        public bool OvercurrentInstantaneousTrip
        {
            get { return ((_bytFaultStatus[0] & 0x80) == 0x80); }
        }

        /// <summary>
        /// This property gets the value to indicate if the manual trip is active.
        /// </summary>
        public bool ManualTripActive
        {
            get { return (_bytFaultStatus[0x00] & 0x01) == 0x01; }
        }

        /// <summary>
        /// This property gets any other trips that occured.
        /// </summary>
        public string OtherTrips
        {
            get
            {
                // Manual and remote are checked together so that a single combined label is shown
                // when both flags are set. An empty string means neither flag is set.
                if (ManualTripActive)
                {
                    if (RemoteTripActive)
                    {
                        // The labels come from the WPF application resources. This needs
                        // Application.Current to be set, and a missing key gives null.
                        return ((string)System.Windows.Application.Current.Resources["FaultData:lblRemoteAndManual"]);
                    }
                    else
                    {
                        return ((string)System.Windows.Application.Current.Resources["FaultData:lblManual"]);
                    }
                }
                else if (RemoteTripActive)
                {
                    return ((string)System.Windows.Application.Current.Resources["FaultData:lblRemote"]);
                }
                else
                {
                    return ("");
                }
            }
        }

        /// <summary>
        /// This property gets the value to indicate if the phase A trip is active.
        /// </summary>
        public bool PhaseATripActive
        {
            get { return (_bytFaultStatus[0x00] & 0x04) == 0x04; }
        }

        /// <summary>
        /// This property gets the value to indicate if the phase B trip is active.
        /// </summary>
        public bool PhaseBTripActive
        {
            get { return (_bytFaultStatus[0x00] & 0x08) == 0x08; }
        }

        /// <summary>
        /// This property gets the value to indicate if the phase C trip is active.
        /// </summary>
        public bool PhaseCTripActive
        {
            get { return (_bytFaultStatus[0x00] & 0x10) == 0x10; }
        }

        /// <summary>
        /// This property will return the value indicating if the phases are reversed.
        /// </summary>
        public bool PhasesReversed
        {
            get { return ((_bytFaultStatus[1] & 0x01) == 0x01); }
        }

        /// <summary>
        /// This property gets the reading number.
        /// </summary>
        public int ReadingNumber
        {
            get { return _intReadingNumber; }
        }

        /// <summary>
        /// This property gets the value to indicate if remote power is available.
        /// </summary>
        public bool RemotePowerAvailable
        {
            get { return (_bytFaultStatus[0x00] & 0x20) == 0x20; }
        }

        /// <summary>
        /// This property gets the value to indicate if the remote trip is active.
        /// </summary>
        public bool RemoteTripActive
        {
            get { return (_bytFaultStatus[0x00] & 0x40) == 0x40; }
        }

        /// <summary>
        /// This property gets the value indicating if the reverse fault is enabled.
        /// </summary>
        public bool ReverseFaultEnabled
        {
            get { return _blnReverseFaultEnabled; }
        }
    }

    /// <summary>
    /// This class manages a collection of fault data for a type 3 control.
    /// </summary>
    public sealed class clsFaultDataGrid
    {
        /// <summary>
        /// This constant defines the maximum number of fault data for a type 3 control.
        /// </summary>
        public const int FAULT_DATA_COUNT_TYPE_3 = 20;

        /// <summary>
        /// This constant defines the byte size of each fault data for a type 3 control (including the checksum).
        /// </summary>
        public const int FAULT_DATA_SIZE_TYPE_3 = 13;

        /// <summary>
        /// This is a reference to our clsState object.
        /// </summary>
        private VelriZa.State.clsState _sfkState = null;

        /// <summary>
        /// This variable will hold the type of control we are dealing with.
        /// </summary>
        private BaseClasses.clsBRARIMEXBase.ControlTypes _typ = BaseClasses.clsBRARIMEXBase.ControlTypes.NONE;

        /// <summary>
        /// This variable indicates whether or not all checksums are valid.
        /// </summary>
        private bool _blnChecksumIsValid = false;

        /// <summary>
        /// This variable indicates whether or not the reverse fault is enabled.
        /// </summary>
        private bool _blnReverseFaultEnabled = false;

        /// <summary>
        /// A method to initialize class level variables.
        /// </summary>
        public clsFaultDataGrid()
        {
        }

        /// <summary>
        /// A method to initialize class level variables.
        /// </summary>
        /// <param name="sfkState">The clsState object.</param>
        /// <param name="typ">The type of control we are dealing with.</param>
        /// <param name="bytData">The data that contains the fault data.</param>
        /// <param name="blnReverseFaultEnabled">A value indicating if the reverse fault is enabled.</param>
        public clsFaultDataGrid(ref VelriZa.State.clsState sfkState, BaseClasses.clsBRARIMEXBase.ControlTypes typ, byte[] bytData, bool blnReverseFaultEnabled)
        {
            try
            {
                _sfkState = sfkState;
                _typ = typ;
                _blnReverseFaultEnabled = blnReverseFaultEnabled;
                // The grid starts as valid, and any single entry with a bad checksum clears it.
                // With all 20 entries valid it stays true.
                _blnChecksumIsValid = true;

                // Twenty entries of 13 bytes each are read, so bytData needs at least 260 bytes.
                for (int i = 0; i < FAULT_DATA_COUNT_TYPE_3; i++)
                {
                    // If an entry's own constructor fails, it catches the error itself, so a short
                    // array still adds all 20 entries here, with the unread ones left at zero and
                    // invalid.
                    clsFaultDataType3 cFaultData = new clsFaultDataType3(ref _sfkState, _typ, i, bytData, _blnReverseFaultEnabled);

                    if (!cFaultData.ChecksumIsValid)
                    {
                        _blnChecksumIsValid = false;
                    }

                    _collFaultData.Add(cFaultData);
                }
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
        /// This collection holds the fault data.
        /// </summary>
        private System.Collections.ObjectModel.Collection<clsFaultDataType3> _collFaultData = new System.Collections.ObjectModel.Collection<clsFaultDataType3>();

        /// <summary>
        /// This property gets the value indicating if all checksums are valid.
        /// </summary>
        public bool ChecksumIsValid
        {
            get { return _blnChecksumIsValid; }
        }

        /// <summary>
        /// This property gets the control type.
        /// </summary>
        public BaseClasses.clsBRARIMEXBase.ControlTypes ControlType
        {
            get { return _typ; }
        }

        /// <summary>
        /// This property gets the fault data collection.
        /// </summary>
        public System.Collections.ObjectModel.Collection<clsFaultDataType3> FaultData
        {
            get { return _collFaultData; }
        }

        /// <summary>
        /// This property gets the value indicating if the reverse fault is enabled.
        /// </summary>
        public bool ReverseFaultEnabled
        {
            get { return _blnReverseFaultEnabled; }
        }
    }

    /// <summary>
    /// This class manages fault data for a control.
    /// </summary>
    public sealed class clsFaultData
    {
        /// <summary>
        /// This is a reference to our clsState object.
        /// </summary>
        private VelriZa.State.clsState _sfkState = null;

        /// <summary>
        /// This variable will hold the type of control we are dealing with.
        /// </summary>
        private BaseClasses.clsBRARIMEXBase.ControlTypes _typ = BaseClasses.clsBRARIMEXBase.ControlTypes.NONE;

        /// <summary>
        /// This variable will hold the fault counter value.
        /// </summary>
        private int _intFaultCounter = 0;

        /// <summary>
        /// This variable will hold phase A fault amps.
        /// </summary>
        private int _intFaultAmpsPhaseA = 0;

        /// <summary>
        /// This variable will hold phase B fault amps.
        /// </summary>
        private int _intFaultAmpsPhaseB = 0;

        /// <summary>
        /// This variable will hold phase C fault amps.
        /// </summary>
        private int _intFaultAmpsPhaseC = 0;

        /// <summary>
        /// This variable will hold the fault status.
        /// </summary>
        private byte _bytFaultStatus = 0x00;

        /// <summary>
        /// This variable will hold the value indicating if the reverse fault is enabled.
        /// </summary>
        private bool _blnReverseFaultEnabled = false;

        /// <summary>
        /// A method to initialize class level variables.
        /// </summary>
        /// <param name="sfkState">The clsState object.</param>
        /// <param name="typ">The type of control we are dealing with.</param>
        /// <param name="intFaultCounter">The fault counter.</param>
        /// <param name="intFaultAmpsPhaseA">The fault amps for phase A.</param>
        /// <param name="intFaultAmpsPhaseB">The fault amps for phase B.</param>
        /// <param name="intFaultAmpsPhaseC">The fault amps for phase C.</param>
        /// <param name="bytFaultStatus">The fault status.</param>
        /// <param name="blnReverseFaultEnabled">A value indicating if the reverse fault is enabled.</param>
        public clsFaultData(ref VelriZa.State.clsState sfkState, BaseClasses.clsBRARIMEXBase.ControlTypes typ,
                                int intFaultCounter, int intFaultAmpsPhaseA, int intFaultAmpsPhaseB, int intFaultAmpsPhaseC,
                                byte bytFaultStatus, bool blnReverseFaultEnabled)
        {
            try
            {
                _sfkState = sfkState;
                _typ = typ;
                _intFaultCounter = intFaultCounter;
                _intFaultAmpsPhaseA = intFaultAmpsPhaseA;
                _intFaultAmpsPhaseB = intFaultAmpsPhaseB;
                _intFaultAmpsPhaseC = intFaultAmpsPhaseC;
                _bytFaultStatus = bytFaultStatus;
                _blnReverseFaultEnabled = blnReverseFaultEnabled;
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
        /// This property gets the control type.
        /// </summary>
        public BaseClasses.clsBRARIMEXBase.ControlTypes ControlType
        {
            get { return _typ; }
        }

        /// <summary>
        /// This property gets fault amps phase A.
        /// </summary>
        public int FaultAmpsPhaseA
        {
            get { return _intFaultAmpsPhaseA; }
        }

        /// <summary>
        /// This property gets fault amps phase B.
        /// </summary>
        public int FaultAmpsPhaseB
        {
            get { return _intFaultAmpsPhaseB; }
        }

        /// <summary>
        /// This property gets fault amps phase C.
        /// </summary>
        public int FaultAmpsPhaseC
        {
            get { return _intFaultAmpsPhaseC; }
        }

        /// <summary>
        /// This property gets fault counter.
        /// </summary>
        public int FaultCounter
        {
            get { return _intFaultCounter; }
        }

        /// <summary>
        /// This property gets the fault data.
        /// </summary>
        public byte FaultData
        {
            get { return _bytFaultStatus; }
        }

        /// <summary>
        /// This property gets the value indicating if the fault status is invalid.
        /// </summary>
        public bool FaultStatusInvalid
        {
            // This single status byte uses the same bit layout as the first type 3 status byte,
            // and bit 0x20 is read here as the valid flag.
            get { return !((_bytFaultStatus & 0x20) == 0x20); }
        }

        /// <summary>
        /// This property gets the value to indicate if the GFI trip is active.
        /// </summary>
        public bool GFITripActive
        {
            get { return (_bytFaultStatus & 0x02) == 0x02; }
        }

        /// <summary>
        /// This property gets the value to indicate if the manual trip is active.
        /// </summary>
        public bool ManualTripActive
        {
            get { return (_bytFaultStatus & 0x01) == 0x01; }
        }

        /// <summary>
        /// This property gets the value to indicate if the phase A trip is active.
        /// </summary>
        public bool PhaseATripActive
        {
            get { return (_bytFaultStatus & 0x04) == 0x04; }
        }

        /// <summary>
        /// This property gets the value to indicate if the phase B trip is active.
        /// </summary>
        public bool PhaseBTripActive
        {
            get { return (_bytFaultStatus & 0x08) == 0x08; }
        }

        /// <summary>
        /// This property gets the value to indicate if the phase C trip is active.
        /// </summary>
        public bool PhaseCTripActive
        {
            get { return (_bytFaultStatus & 0x10) == 0x10; }
        }

        /// <summary>
        /// This property gets the value to indicate if the remote trip is active.
        /// </summary>
        public bool RemoteTripActive
        {
            get { return (_bytFaultStatus & 0x40) == 0x40; }
        }

        /// <summary>
        /// This property gets the value indicating if the reverse fault is enabled.
        /// </summary>
        public bool ReverseFaultEnabled
        {
            get { return _blnReverseFaultEnabled; }
        }
    }
}
