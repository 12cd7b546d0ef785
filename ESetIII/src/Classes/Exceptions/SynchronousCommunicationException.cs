using System;

namespace ESetIII.Classes.Exceptions
{
    /// <summary>
    /// This exceptions are used by the synchronous Communications object when a communications 
    /// event other than the TIMEOUT has occurred
    /// </summary>
    public class SynchronousCommunicationException : Exception
    {
        #region Public Constructors
        /// <summary>
        /// Instantiates a new SynchronousCommunicationException. 
        /// </summary>
        public SynchronousCommunicationException() : base()
        {
        }
                
        /// <summary>
        /// Instantiates a new SynchronousCommunicationException and passing on an error 
        /// message (if necessary).
        /// </summary>
        /// <param name="strMessage">The message associated with the exception</param>
        public SynchronousCommunicationException(String strMessage) : base(strMessage)
        {
        }
        #endregion
    }
}
