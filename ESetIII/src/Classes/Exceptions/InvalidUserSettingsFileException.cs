/*
 * Exception type offering the three usual Exception constructors: none, a message only, or a
 * message with an inner exception; it adds no data of its own.
 */
using System;

namespace ESetIII.Classes.Exceptions
{
    public class InvalidUserSettingsFileException : Exception
    {
        public InvalidUserSettingsFileException()
        {
        }

        public InvalidUserSettingsFileException(string message)
            : base(message)
        {
        }

        public InvalidUserSettingsFileException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
