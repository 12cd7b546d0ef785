using System;

namespace ESetIII.Classes.Exceptions
{
    /// <summary>
    /// This exception is used by the synchronous Communications object.  It is thrown
    /// when the communications object encounters an error.
    /// </summary>
    public class ErrorOccurredException : SynchronousCommunicationException
    {
        /// <summary>
        /// Instantiates a new ErrorOccurredException.
        /// </summary>
        public ErrorOccurredException(String strMessage)
            : base(strMessage)
        {
        }
    }
}
