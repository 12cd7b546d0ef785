namespace ESetIII.Classes
{
    /// <summary>
    /// The names of the tables, columns and setting kinds of the settings store (settings.xml),
    /// read as a DataSet without a schema: every element is a table, every attribute a column, and
    /// every nested element gets a key column named after its parent element plus "_Id".
    /// </summary>
    public static class clsDefinitions
    {
        #region Enumerations

        /// <summary>
        /// The outcome of loading the settings store.
        /// </summary>
        public enum SettingsStatus
        {
            OK = 0,
            NOT_FOUND = 1,
            EXCEPTION = 2
        }

        #endregion

        #region DataSet

        /// <summary>
        /// The name of the settings DataSet (the root element of settings.xml).
        /// </summary>
        public const string SETTINGS = "settings";

        /// <summary>
        /// The operator joined into DataTable.Select filters.
        /// </summary>
        public const string EQUAL = " = ";

        #endregion

        #region Tables

        public const string TABLE_LAST_VIEWED = "last_viewed";
        public const string TABLE_PORT = "port";
        public const string TABLE_USER_SETTINGS = "user_settings";
        public const string TABLE_MVI = "mvi";
        public const string TABLE_CONTROL_SETTINGS = "control_settings";
        public const string TABLE_SETTINGS = "settings";
        public const string TABLE_SETTING = "setting";
        public const string TABLE_CURVES = "curves";
        public const string TABLE_CURVE = "curve";
        public const string TABLE_MIN_TRIP = "min_trip";
        public const string TABLE_VALUE = "value";

        #endregion

        #region Columns

        public const string COLUMN_ID = "id";
        public const string COLUMN_MVI_ID = "mvi_Id";
        public const string TABLE_COLUMN_MVI_ID = "mvi_Id";
        public const string TABLE_COLUMN_CONTROL_SETTINGS_ID = "control_settings_Id";
        public const string TABLE_COLUMN_SETTINGS_ID = "settings_Id";
        public const string TABLE_COLUMN_CURVES_ID = "curves_Id";
        public const string TABLE_COLUMN_MIN_TRIP_ID = "min_trip_Id";
        public const string TABLE_COLUMN_IR_MIN_TRIP_ID = "ir_min_trip_Id";
        public const string TABLE_COLUMN_IR_ACTIVE_TIME_ID = "ir_active_time_Id";
        public const string TABLE_COLUMN_OC_TIME_DELAY_ID = "oc_time_delay_Id";
        public const string TABLE_COLUMN_GFI_MIN_TRIP_ID = "gfi_min_trip_Id";
        public const string TABLE_COLUMN_GFI_TIME_DELAY_ID = "gfi_time_delay_Id";
        public const string TABLE_COLUMN_VALUE = "value";
        public const string TABLE_COLUMN_DISPLAY = "display";
        public const string TABLE_COLUMN_NAME = "name";
        public const string TABLE_COLUMN_BAUDRATE = "baudrate";
        public const string TABLE_COLUMN_DATABITS = "databits";
        public const string TABLE_COLUMN_STOPBITS = "stopbits";
        public const string TABLE_COLUMN_PARITY = "parity";
        public const string TABLE_COLUMN_CURVE_TYPE = "curvetype";
        public const string TABLE_COLUMN_NUMBER = "number";
        public const string TABLE_COLUMN_TYPE = "type";
        public const string TABLE_COLUMN_MIN = "min";
        public const string TABLE_COLUMN_MAX = "max";
        public const string TABLE_COLUMN_DEFAULT = "default";
        public const string TABLE_COLUMN_STEP = "step";
        public const string TABLE_COLUMN_FORMAT = "format";
        public const string TABLE_COLUMN_TOOLTIP = "tooltip";
        public const string TABLE_COLUMN_CTYPE = "ctype";
        public const string TABLE_COLUMN_SELECTED = "selected";
        public const string TABLE_COLUMN_FILENAME = "filename";
        public const string TABLE_COLUMN_DESCRIPTION = "description";

        #endregion

        #region Setting Names

        /// <summary>
        /// The names of the setting rows; the same texts as the keys of clsControlSettings.
        /// </summary>
        public const string BASE_MIN_TRIP = "min_trip";
        public const string BASE_ADDER = "adder";
        public const string BASE_MULTIPLIER = "multiplier";
        public const string BASE_MIN_RESPONSE_TIME = "min_response_time";
        public const string BASE_INRUSH_MIN_TRIP_MULT = "inrush_min_trip_mult";
        public const string BASE_INRUSH_ACTIVE_TIME = "inrush_active_time";
        public const string BASE_INSTANT_TRIP = "instant_trip";
        public const string BASE_OC_TIME_DELAY = "time_delay";

        #endregion

        #region Display Data

        /// <summary>
        /// The table and columns of the lists bound to the combo boxes.
        /// </summary>
        public const string COM_DSP_DATA = "display_data";
        public const string COL_DSPLY = "display";
        public const string COL_VALUE = "value";

        #endregion

        #region Application Settings

        /// <summary>
        /// The appSettings key of the custom curves folder, and the mark of a path under the common documents.
        /// </summary>
        public const string REGISTRY_CUSTOM_CURVES_DIR = "customCurvesDirectory";
        public const string REGISTRY_TILDE = "~";

        #endregion
    }
}
