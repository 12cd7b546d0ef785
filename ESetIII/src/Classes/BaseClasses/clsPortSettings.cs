using System.IO.Ports;

namespace ESetIII.Classes.BaseClasses
{
    /// <summary>
    /// The serial port settings the communications object opens the device with.
    /// </summary>
    public class clsPortSettings
    {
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
