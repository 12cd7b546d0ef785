
namespace ESetIII.Classes
{
    /// <summary>
    /// Application-wide options, each a plain auto-property with no defaults or checks.
    /// </summary>
    internal class clsApplicationSpecificState
    {
        /// <value>
        /// The calibration.
        /// </value>
        public bool Calibration { get; set; }

        /// <value>
        /// The curve debug data.
        /// </value>
        public bool CurveDebugData { get; set; }

        /// <value>
        /// The database location.
        /// </value>
        public string DatabaseLocation { get; set; }

        /// <value>
        /// The name of the database.
        /// </value>
        public string DatabaseName { get; set; }

        /// <value>
        /// <c>true</c> if [display spanish]; otherwise, <c>false</c>.
        /// </value>
        public bool DisplaySpanish { get; set; }

        /// <value>
        /// <c>true</c> if [enable logging]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableLogging { get; set; }

        /// <value>
        /// <c>true</c> if factory; otherwise, <c>false</c>.
        /// </value>
        public bool Factory { get; set; }

        /// <value>
        /// The help namespace.
        /// </value>
        public string HelpNamespace { get; set; }

        /// <value>
        /// <c>true</c> if [marshal errors]; otherwise, <c>false</c>.
        /// </value>
        public bool MarshalErrors { get; set; }

        /// <value>
        /// <c>true</c> if type3 controls; otherwise, <c>false</c>.
        /// </value>
        public bool Type3Controls { get; set; }

        /// <value>
        /// The name of the user settings filename.
        /// </value>
        public string UserSettingsFilename { get; set; }

    }

}
