/*
 * Holds one curve's raw data as four byte arrays (time and current, each split into MS and LS
 * arrays) plus two UInt32 arrays for X and Y. Every property just stores or returns the array
 * reference it is given, so a caller that keeps an array shares it with this object.
 */
using System;
namespace ESetIII.Classes.BaseClasses {
    public sealed class clsCurveData {
        private byte[] _TimeMSData, _TimeLSData;
		private byte[] _CurrentMSData, _CurrentLSData;
        /// <summary>
        /// No lengths are checked, so XData and YData need not match each other or the byte arrays.
        /// </summary>
        private UInt32[] _XData, _YData;

        public byte[] TimeMSData {
            get { return _TimeMSData; }
            set { _TimeMSData = value; }
        }

        public byte[] TimeLSData {
            get { return _TimeLSData; }
            set { _TimeLSData = value; }
        }

        public byte[] CurrentMSData {
            get { return _CurrentMSData; }
            set { _CurrentMSData = value; }
        }

        public byte[] CurrentLSData {
            get { return _CurrentLSData; }
            set { _CurrentLSData = value; }
        }

        public uint[] XData {
            get { return _XData; }
            set { _XData = value; }
        }

        public uint[] YData {
            get { return _YData; }
            set { _YData = value; }
        }
      

    }
}
