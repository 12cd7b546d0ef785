/*
 * Holds curve data prepared for export, with every value kept as text. The scalar settings (Adder,
 * Multiplier, MinResponseTime, MinTrip, Divisor, Scaler) are single strings, and the MinTrip,
 * Time, Current, X and Y series plus the column headers are string arrays. Nothing is parsed,
 * validated or copied: each property stores and returns exactly what it was given.
 */
namespace ESetIII.Classes.BaseClasses {
    public sealed class clsExportData {

        private string _Adder;
        private string _Multiplier;
        private string _MinResponseTime;
        private string _MinTrip, _Divisor, _Scaler;
        /// <summary>
        /// Backing field for TimeData.
        /// </summary>
        private string[] _arraryTime;
        private string[] _arrayCurrent;
        private string[] _arrayMinTrip;
        private string[] _arrayX, _arrayY;
        private string[] _ColumnHeaders;


        public string Adder {
            get { return _Adder; }
            set { _Adder = value; }
        }
        public string Multiplier {
            get { return _Multiplier; }
            set { _Multiplier = value; }
        }

        public string MinResponseTime {
            get { return _MinResponseTime; }
            set { _MinResponseTime = value; }
        } 
        public string MinTrip {
            get { return _MinTrip; }
            set { _MinTrip = value; }
        }
        public string Divisor {
            get { return _Divisor; }
            set { _Divisor = value; }
        }
        public string Scaler {
            get { return _Scaler; }
            set { _Scaler = value; }
        }
        /// <summary>
        /// MinTripData is a separate array from the scalar MinTrip above; setting one does not
        /// change the other.
        /// </summary>
        public string[] MinTripData {
            get { return _arrayMinTrip; }
            set { _arrayMinTrip = value; }
        }

        public string[] TimeData {
            get { return _arraryTime; }
            set { _arraryTime = value; }
        }

        public string[] CurrentData {
            get { return _arrayCurrent; }
            set { _arrayCurrent = value; }
        }

        public string[] XData {
            get { return _arrayX; }
            set { _arrayX = value; }
        }

        public string[] YData {
            get { return _arrayY; }
            set { _arrayY = value; }
        }

        /// <summary>
        /// ColumnHeaders is stored independently, so nothing checks that its length matches the
        /// number of data arrays.
        /// </summary>
        public string[] ColumnHeaders {
            get { return _ColumnHeaders; }
            set { _ColumnHeaders = value; }
        }
    }
}
