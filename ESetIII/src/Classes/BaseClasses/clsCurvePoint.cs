/*
 * A mutable record for one curve point: an integer Number, a PercentMinTrip value and a Time
 * value, each stored exactly as set.
 */
namespace ESetIII.Classes.BaseClasses {
    public sealed class clsCurvePoint {

        private double _dblPercentMinTrip;
        private double _dblTime;
        private int _intNumber;

        /// <summary>
        /// Number is a plain settable int; no uniqueness or range is enforced here.
        /// </summary>
        public int Number
        {
            get { return _intNumber; }
            set { _intNumber = value; }
        }

        public double PercentMinTrip {
            get { return _dblPercentMinTrip; }
            set { _dblPercentMinTrip = value; }
        }

        public double Time {
            get { return _dblTime; }
            set { _dblTime = value; }
        }

    }
}
