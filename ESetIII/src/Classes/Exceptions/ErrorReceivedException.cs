using System;

namespace ESetIII.Classes.Exceptions
{
    /// <summary>
    /// This exception is used by the synchronous Communications object.  It is thrown
    /// when the hardware reports an error.
    /// </summary>
    class ErrorReceivedException : SynchronousCommunicationException
    {
        /// <summary>
        /// Instantiates a new ErrorReceivedException.
        /// </summary>
        public ErrorReceivedException(String strMessage)
            : base(strMessage)
        {
        }
    }
}
