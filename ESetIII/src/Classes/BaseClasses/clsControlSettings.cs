/*
 * Groups a curve type and curve number with sixteen clsControlSetting objects. The first eight
 * cover the roles min trip, adder, multiplier, min response time, inrush min-trip multiplier,
 * inrush active time, instant trip and time delay. The second eight, prefixed GFI, repeat those
 * roles in the same order. The string constants give one lowercase key per role.
 */
namespace ESetIII.Classes.BaseClasses
{
    public sealed class clsControlSettings
    {
        #region Constants

        /// <summary>
        /// The eight keys follow the property order below. INRUSH_MULTIPLIER's value is
        /// "inrush_min_trip_mult", not a copy of its constant name, and TIME_DELAY pairs with
        /// OCTimeDelay.
        /// </summary>
        public const string MIN_TRIP = "min_trip";
        public const string ADDER = "adder";
        public const string MULTIPLIER = "multiplier";
        public const string MIN_RESPONSE_TIME = "min_response_time";
        public const string INRUSH_MULTIPLIER = "inrush_min_trip_mult";
        public const string INRUSH_ACTIVE_TIME = "inrush_active_time";
        public const string INSTANT_TRIP = "instant_trip";
        public const string TIME_DELAY = "time_delay";

        #endregion

        #region Constructors

        /// <summary>
        /// Each property gets its own new instance, so none starts null and no two share an object.
        /// Changing one setting does not affect its GFI twin.
        /// </summary>
        public clsControlSettings()
        {
            MinTrip = new clsControlSetting();
            Adder = new clsControlSetting();
            Multiplier = new clsControlSetting();
            MinResponseTime = new clsControlSetting();
            InrushMinTripMultiplier = new clsControlSetting();
            InrushActiveTime = new clsControlSetting();
            InstantTrip = new clsControlSetting();
            OCTimeDelay = new clsControlSetting();

            // This set is built in the same order as the first, so position n here matches
            // position n above.
            GFIMinTrip = new clsControlSetting();
            GFIAdder = new clsControlSetting();
            GFIMultiplier = new clsControlSetting();
            GFIMinResponseTime = new clsControlSetting();
            GFIInrushMinTripMultiplier = new clsControlSetting();
            GFIInrushActiveTime = new clsControlSetting();
            GFIInstantTrip = new clsControlSetting();
            GFITimeDelay = new clsControlSetting();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The constructor does not set CurveType, so it holds the enum's zero value until it is
        /// assigned.
        /// </summary>
        public clsBRARIMEXCurveBase.CurveTypes CurveType { get; set; }

        /// <summary>
        /// CurveNumber starts at 0 until it is set.
        /// </summary>
        public int CurveNumber { get; set; }

        public clsControlSetting MinTrip { get; set; }
        public clsControlSetting Adder { get; set; }
        public clsControlSetting Multiplier { get; set; }
        public clsControlSetting MinResponseTime { get; set; }
        public clsControlSetting InrushMinTripMultiplier { get; set; }
        public clsControlSetting InrushActiveTime { get; set; }
        public clsControlSetting InstantTrip { get; set; }
        public clsControlSetting OCTimeDelay { get; set; }

        public clsControlSetting GFIMinTrip { get; set; }
        public clsControlSetting GFIAdder { get; set; }
        public clsControlSetting GFIMultiplier { get; set; }
        public clsControlSetting GFIMinResponseTime { get; set; }
        public clsControlSetting GFIInrushMinTripMultiplier { get; set; }
        public clsControlSetting GFIInrushActiveTime { get; set; }
        public clsControlSetting GFIInstantTrip { get; set; }
        public clsControlSetting GFITimeDelay { get; set; }

        #endregion
    }
}
