namespace ESetIII.Classes.Exceptions
{
    /// <summary>
    /// This exception is used by the synchronous Communications object.  It is thrown
    /// when the communications object has timed out.
    /// </summary>
    class TimeoutOccurredException : SynchronousCommunicationException
    {
        /// <summary>
        /// Instantiates a new TimeoutOccurredException.
        /// </summary>
        public TimeoutOccurredException()
            : base()
        {
        }
    }
}
