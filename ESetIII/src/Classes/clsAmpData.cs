/*
 * Holds one set of current readings for a control, filled by one of two constructors that decide
 * which fields carry data. The amp constructor fills the three phase currents and a single GFI
 * value and tags the object TYPE_AMP. The calibration constructor fills the phases, a GFI low/high
 * pair and a per-phase calibration table and tags it TYPE_CALIBRATION. Callers check DataType to
 * know which properties are meaningful, since fields the chosen constructor skips keep their
 * default of zero or null.
 */
using System;
using ESetIII.Classes.BaseClasses;
using VelriZa.ErrorHandling;
using VelriZa.State;

namespace ESetIII.Classes
{
    public sealed class clsAmpData
    {
        private clsState _sfkState;
        private clsBRARIMEXBase.ControlTypes _typControl;
        private DATA_TYPE _typData;
        private UInt16 _usrtPhaseAAmps;
        private UInt16 _usrtPhaseBAmps;
        private UInt16 _usrtPhaseCAmps;
        private UInt16 _usrtGFIAmps;
        private UInt16 _usrtGFILowAmps;
        private UInt16 _usrtGFIHighAmps;
        private bool _blnReverseFaultEnabled;
        /// <summary>
        /// Three rows for phases A, B and C and two columns: column 0 holds the calibration byte
        /// and column 1 the minimum calibration byte, so [1,1] is phase B's minimum. Each entry
        /// lies in 0 to 255 because it is widened from a Byte.
        /// </summary>
        private Int32[,] _intUnitCalibrationFactors;

        public clsAmpData(ref clsState sfkState, clsBRARIMEXBase.ControlTypes typ, UInt16 usrtPhaseAAmps, UInt16 usrtPhaseBAmps, UInt16 usrtPhaseCAmps,
            UInt16 usrtGFIAmps, bool blnReverseFaultEnabled)
        {
            try
            {
                _sfkState = sfkState;
                _typControl = typ;
                _usrtPhaseAAmps = usrtPhaseAAmps;
                _usrtPhaseBAmps = usrtPhaseBAmps;
                _usrtPhaseCAmps = usrtPhaseCAmps;
                _usrtGFIAmps = usrtGFIAmps;
                _blnReverseFaultEnabled = blnReverseFaultEnabled;
                // Set last, so if an earlier step threw and the catch ran, DataType stays at its
                // default TYPE_NONE.
                _typData = DATA_TYPE.TYPE_AMP;
            }
            catch (Exception ex)
            {
                // Errors are logged and passed to the shared handler rather than rethrown, so the
                // caller can still receive a partly filled object.
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }
        /// <summary>
        /// GFIAmps stays 0 here, just as GFILowAmps and GFIHighAmps stay 0 in the amp constructor.
        /// </summary>
        public clsAmpData(ref clsState sfkState, clsBRARIMEXBase.ControlTypes typ, UInt16 usrtPhaseAAmps, UInt16 usrtPhaseBAmps, UInt16 usrtPhaseCAmps,
            UInt16 usrtGFILowAmps, UInt16 usrtGFIHighAmps, bool blnReverseFaultEnabled, Byte bytPhaseACal, Byte bytPhaseAMinCal,
            Byte bytPhaseBCal, Byte bytPhaseBMinCal, Byte bytPhaseCCal, Byte bytPhaseCMinCal)
        {
            try
            {
                _sfkState = sfkState;
                _typControl = typ;
                _usrtPhaseAAmps = usrtPhaseAAmps;
                _usrtPhaseBAmps = usrtPhaseBAmps;
                _usrtPhaseCAmps = usrtPhaseCAmps;
                _usrtGFILowAmps = usrtGFILowAmps;
                _usrtGFIHighAmps = usrtGFIHighAmps;
                _blnReverseFaultEnabled = blnReverseFaultEnabled;
                _intUnitCalibrationFactors = new Int32[3, 2];
                _intUnitCalibrationFactors[0, 0] = (Int32)bytPhaseACal;
                _intUnitCalibrationFactors[0, 1] = (Int32)bytPhaseAMinCal;
                _intUnitCalibrationFactors[1, 0] = (Int32)bytPhaseBCal;
                _intUnitCalibrationFactors[1, 1] = (Int32)bytPhaseBMinCal;
                _intUnitCalibrationFactors[2, 0] = (Int32)bytPhaseCCal;
                _intUnitCalibrationFactors[2, 1] = (Int32)bytPhaseCMinCal;
                _typData = DATA_TYPE.TYPE_CALIBRATION;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }
        public clsBRARIMEXBase.ControlTypes ControlType
        {
            get { return _typControl; }
        }
        /// <summary>
        /// Each amp getter widens the stored 16-bit value to UInt32 without changing it, so the
        /// values range from 0 to 65535.
        /// </summary>
        public UInt32 PhaseAAmps
        {
            get { return _usrtPhaseAAmps; }
        }
        public UInt32 PhaseBAmps
        {
            get { return _usrtPhaseBAmps; }
        }
        public UInt32 PhaseCAmps
        {
            get { return _usrtPhaseCAmps; }
        }
        public UInt32 GFIAmps
        {
            get { return _usrtGFIAmps; }
        }
        public UInt32 GFILowAmps
        {
            get { return _usrtGFILowAmps; }
        }
        public UInt32 GFIHighAmps
        {
            get { return _usrtGFIHighAmps; }
        }
        public bool ReverseFaultEnabled
        {
            get { return _blnReverseFaultEnabled; }
        }
        public DATA_TYPE DataType
        {
            get { return _typData; }
        }
        /// <summary>
        /// Returns the stored array itself, not a copy, so a caller's writes change this object's
        /// table; it is null for TYPE_AMP objects.
        /// </summary>
        public Int32[,] UnitCalibrationData
        {
            get { return _intUnitCalibrationFactors; }
        }

        public enum DATA_TYPE
        {
            TYPE_NONE = 0,
            TYPE_AMP = 1,
            TYPE_CALIBRATION = 2
        }

    }
}
