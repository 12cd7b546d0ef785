namespace ESetIII.Classes.Exceptions
{
    /// <summary>
    /// This exception is used by the synchronous Communications object.  It is thrown
    /// when the objects is already processing a request.
    /// </summary>
    class CommunicationsBusyException : SynchronousCommunicationException
    {
        /// <summary>
        /// Instantiates a new CommunicationsBusyException.
        /// </summary>
        public CommunicationsBusyException()
            : base()
        {
        }
    }
}
