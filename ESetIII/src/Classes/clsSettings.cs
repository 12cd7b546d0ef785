using System;
using ESetIII.Classes.BaseClasses;

namespace ESetIII.Classes
{
    /// <summary>
    /// This is the remanent of the legacy, binary based ESet. The idea was to have a place to
    /// store the current settings of the client while offline.
    /// </summary>
    public sealed class clsSettings
    {
        #region Public Constructors
        /// <summary>
        /// Leaves every property at its type default, so the string settings stay null until they
        /// are assigned.
        /// </summary>
        public clsSettings()
        {
        }
        
        /// <summary>
        /// Create a clsSettings given a clsControlSettings; useful for converting
        /// calls to devices.
        /// </summary>
        /// <param name="cls"></param>
        public clsSettings(clsControlSettings cls)
        {
            // The control type is always set to THREE_PHASE_V3 here, whatever control the source
            // settings came from.
            this.ControlType = clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3;

            // Only the curve type and number are carried over. CurveFile, CurveName, Divisor,
            // Scaler, the ground-fault curve fields and the bool flags keep their defaults.
            this.CurveType = cls.CurveType;
            this.CurveNumber = cls.CurveNumber;
                                
            // Each value is the Default of the matching source setting, so only the default value
            // is copied and any limits held alongside it are not.
            this.MinimumTrip = cls.MinTrip.Default;
            this.Adder = cls.Adder.Default;
            this.Multiplier = cls.Multiplier.Default;            
            this.MinimumResponseTime = cls.MinResponseTime.Default;
            this.InrushMinimumTripMultiplier = cls.InrushMinTripMultiplier.Default;
            this.InrushActiveTime = cls.InrushActiveTime.Default;
            this.InstantaneousTrip = cls.InstantTrip.Default;
            this.OCTimeDelay = cls.OCTimeDelay.Default;
            
            // The ground-fault group is filled the same way and in the same order as the
            // overcurrent group above.
            this.GFIMinimumTrip = cls.GFIMinTrip.Default;
            this.GFIAdder = cls.GFIAdder.Default;
            this.GFIMultiplier = cls.GFIMultiplier.Default;            
            this.GFIMinimumResponseTime = cls.GFIMinResponseTime.Default;
            this.GFIInrushMinimumTripMultiplier = cls.GFIInrushMinTripMultiplier.Default;
            this.GFIInrushActiveTime = cls.GFIInrushActiveTime.Default;
            this.GFIInstantaneousTrip = cls.GFIInstantTrip.Default;
            this.GFITimeDelay = cls.GFITimeDelay.Default;
        }


        /// <summary>
        /// Copies every property one by one. Strings are immutable, so sharing them with the source
        /// is enough for an independent copy. A property added to this class must also be added
        /// here, or copies will silently drop it.
        /// </summary>
        public clsSettings(clsSettings cls)
        {
            this.Adder = cls.Adder;
            this.ControlType = cls.ControlType;
            this.CurveFile = cls.CurveFile;
            this.CurveName = cls.CurveName;
            this.CurveNumber = cls.CurveNumber;
            this.CurveType = cls.CurveType;
            this.Divisor = cls.Divisor;
            this.UploadGroundCurve = cls.UploadGroundCurve;
            this.GFIAdder = cls.GFIAdder;
            this.GFICurveName = cls.GFICurveName;
            this.GFICurveNumber = cls.GFICurveNumber;
            this.GFICurveType = cls.GFICurveType;
            this.GFIDisabled = cls.GFIDisabled;
            this.GFIDivisor = cls.GFIDivisor;
            this.GFIInrushActiveTime = cls.GFIInrushActiveTime;
            this.GFIInrushMinimumTripMultiplier = cls.GFIInrushMinimumTripMultiplier;
            this.GFIInstantaneousTrip = cls.GFIInstantaneousTrip;
            this.GFIMinimumResponseTime = cls.GFIMinimumResponseTime;
            this.GFIMinimumTrip = cls.GFIMinimumTrip;
            this.GFIMultiplier = cls.GFIMultiplier;
            this.GFIScaler = cls.GFIScaler;
            this.GFITimeDelay = cls.GFITimeDelay;
            this.InrushActiveTime = cls.InrushActiveTime;
            this.InrushMinimumTripMultiplier = cls.InrushMinimumTripMultiplier;
            this.InstantaneousTrip = cls.InstantaneousTrip;
            this.MinimumResponseTime = cls.MinimumResponseTime;
            this.MinimumTrip = cls.MinimumTrip;
            this.Multiplier = cls.Multiplier;
            this.OCDisabled = cls.OCDisabled;
            this.OCTimeDelay = cls.OCTimeDelay;
            this.ReverseFaultData = cls.ReverseFaultData;
            this.Scaler = cls.Scaler;
            this.SentCurveTypeRec = cls.SentCurveTypeRec;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Default adder value of curve.
        /// (0-80 | 16-bit signed integer)
        /// </summary>        
        public string Adder { get; set; }

        /// <summary>
        /// Control type (aka model).
        /// </summary>
        public clsBRARIMEXBase.ControlTypes ControlType { get; set; }

        /// <summary>
        /// File name of curve to save to just 8 characters without extension
        /// Can be fewer.
        /// </summary>        
        public string CurveFile { get; set; }

        /// <summary>
        /// This is the name of the curve as reported by the device. This name might differes from the file 
        /// name if the user customizes the name of the curve.
        /// (0-8 | String)
        /// </summary>
        public string CurveName { get; set; }

        /// <summary>
        /// The number of the curve.
        /// For standard curves the number must correspond with what the hardware firmware knows about.
        /// For custom curves the number is between 1-255.
        /// </summary>
        public int CurveNumber { get; set; }

        /// <summary>
        /// Curve type.
        /// </summary>
        public clsBRARIMEXCurveBase.CurveTypes CurveType { get; set; }

        /// <summary>
        /// Default divisor value of curve.
        /// (0-10159 | 16-bit unsigned integer)
        /// </summary>        
        public string Divisor { get; set; }
        
        /// <summary>
        /// True if user decides to update hardware with ground curve. False otherwise.
        /// </summary>
        public bool UploadGroundCurve { get; set; }

        /// <summary>
        /// Ground Fault default adder
        /// </summary>
        public string GFIAdder { get; set; }

        /// <summary>
        /// Ground Fault curve name.
        /// </summary>
        public string GFICurveName { get; set; }

        /// <summary>
        /// Ground Fault curve number.
        /// </summary>
        public int GFICurveNumber { get; set; }

        /// <summary>
        /// Ground fault curve type.
        /// </summary>
        public clsBRARIMEXCurveBase.CurveTypes GFICurveType { get; set; }

        /// <summary>
        /// Enable or Disable Ground Fault Overcurrent
        /// (17-81 | 8-bit unsigned integer)
        /// </summary>
        public bool GFIDisabled { get; set; }

        /// <summary>
        /// Default divisor value of curve.
        /// (0-10159 | 16-bit unsigned integer)
        /// </summary>
        public string GFIDivisor { get; set; }

        /// <summary>
        /// Default external active time attribute value of the curve.
        /// Bytes 5-6 (0-9999 | 16-bit unsigned integer)
        /// </summary>
        public string GFIInrushActiveTime { get; set; }

        /// <summary>
        /// Default inrush multiplier value of the curve.
        /// (0-9999 | 16-bit unsigned integer)
        /// </summary>
        public string GFIInrushMinimumTripMultiplier { get; set; }

        /// <summary>
        /// Instantaneous trip threshold.  A number greater than or equal to the 
        /// instantaneous trip threshold will cause the breaker to trip with zero 
        /// time delay. Instantaneous trip current is equal to
        /// (instant_trip_value * 4096/5).
        /// (0-10159 | 16-bit unsigned integer)
        /// </summary>        
        public string GFIInstantaneousTrip { get; set; }

        /// <summary>
        /// Default minimum response time attribute value of the curve.
        /// Bytes 19-20 (0-65535 | 16-bit signed integer)
        /// </summary>
        public string GFIMinimumResponseTime { get; set; }

        /// <summary>
        /// Ground Fault - Default minimum trip value of the curve.            
        /// (0-10159 | 16-bit unsigned integer)
        /// </summary>
        public string GFIMinimumTrip { get; set; }

        /// <summary>
        /// Default multiplier value of curve.
        /// (0-10159 | 16-bit unsigned integer)
        /// </summary>
        public string GFIMultiplier { get; set; }

        /// <summary>
        /// Ground Fault default scaler.
        /// </summary>
        public string GFIScaler { get; set; }

        /// <summary>
        /// Ground Fault - Default time delay.
        /// </summary>
        public string GFITimeDelay { get; set; }

        /// <summary>
        /// Default external active time attribute value of the curve.
        /// (0-9999 | 16-bit unsigned integer)
        /// </summary>
        public string InrushActiveTime { get; set; }

        /// <summary>
        /// Default inrush multiplier value of the curve.
        /// (0-9999 | 16-bit unsigned integer)
        /// </summary>
        public string InrushMinimumTripMultiplier { get; set; }

        /// <summary>
        /// Instantaneous trip threshold.  A number greater than or equal to the 
        /// instantaneous trip threshold will cause the breaker to trip with zero 
        /// time delay. Instantaneous trip current is equal to
        /// (instant_trip_value * 4096/5).
        /// (0-10159 | 16-bit unsigned integer)
        /// </summary>        
        public string InstantaneousTrip { get; set; }

        /// <summary>
        /// Default minimum response time attribute value of the curve (0-65535 | 16-bit signed integer).        
        /// </summary>
        public string MinimumResponseTime { get; set; }

        /// <summary>
        /// Default minimum trip value of the curve.            
        /// (0-10159 | 16-bit unsigned integer)
        /// </summary>
        public string MinimumTrip { get; set; }

        /// <summary>
        /// Default multiplier value of curve.
        /// (0-10159 | 16-bit unsigned integer)
        /// The curve is then plotted using the current tolerance (see Table 5-2 for a complete list of 
        /// overcurrent curve attributes).
        /// </summary>
        public string Multiplier { get; set; }

        /// <summary>
        /// Enable or Disable Overcurrent Curve
        /// (17-81 | 8-bit unsigned integer)
        /// </summary>
        public bool OCDisabled { get; set; }

        /// <summary>
        /// Default time delay.        
        /// </summary>
        public string OCTimeDelay { get; set; }

        /// <summary>
        /// True if the fault data is in reversed order.
        /// </summary>
        public bool ReverseFaultData { get; set; }

        /// <summary>
        /// Default scaler.
        /// </summary>
        public string Scaler { get; set; }

        /// <summary>
        /// True if the curve type has already been retreived from the database. False if curve type
        /// still needs to be retreieved.
        /// </summary>
        public bool SentCurveTypeRec { get; set; }
        #endregion
    }
}
