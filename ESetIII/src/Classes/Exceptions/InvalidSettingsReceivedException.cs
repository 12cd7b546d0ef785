namespace ESetIII.Classes.Exceptions
{
    /// <summary>
    /// This exception is used by the synchronous Communications object.  It is thrown
    /// when the hardware indicates that the settings recieved are not valid for it.
    /// </summary>
    class InvalidSettingsReceivedException : SynchronousCommunicationException
    {
        /// <summary>
        /// Instantiates a new InvalidSettingsReceivedException.
        /// </summary>
        public InvalidSettingsReceivedException()
            : base()
        {
        }
    }
}
