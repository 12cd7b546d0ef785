namespace ESetIII.Classes.Exceptions
{
    /// <summary>
    /// This exception is used by the synchronous Communications object.  It is thrown
    /// when the hardware indicates that it has no firmware.
    /// </summary>
    class NoFirmwareReceivedException : SynchronousCommunicationException
    {
        /// <summary>
        /// Instantiates a new NoFirmwareReceivedException.
        /// </summary>
        public NoFirmwareReceivedException()
            : base()
        {
        }
    }
}
