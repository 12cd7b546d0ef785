using System.IO.Ports;

namespace ESetIII.Classes.BaseClasses
{
    /// <summary>
    /// The serial port settings the communications object opens the device with.
    /// </summary>
    public class clsPortSettings
    {
        #region Constructors

        /// <summary>
        /// The settings a new port starts with: COM1, 9600 baud, 8 data bits, one stop bit, no parity.
        /// </summary>
        public clsPortSettings()
        {
            Port = "COM1";
            BaudRate = 9600;
            DataBits = 8;
            StopBits = StopBits.One;
            Parity = Parity.None;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The name of the port, e.g. COM1.
        /// </summary>
        public string Port { get; set; }

        /// <summary>
        /// The baud rate.
        /// </summary>
        public int BaudRate { get; set; }

        /// <summary>
        /// The number of data bits.
        /// </summary>
        public int DataBits { get; set; }

        /// <summary>
        /// The stop bits.
        /// </summary>
        public StopBits StopBits { get; set; }

        /// <summary>
        /// The parity.
        /// </summary>
        public Parity Parity { get; set; }

        #endregion
    }
}
