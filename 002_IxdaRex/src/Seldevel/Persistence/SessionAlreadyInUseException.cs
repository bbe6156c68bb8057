/*
 * Exception for a session that is already in use, with the usual three constructors: none, a
 * message, or a message plus an inner exception.
 */
using System;

namespace Seldevel.Persistence
{
    public class SessionAlreadyInUseException : Exception
    {
        public SessionAlreadyInUseException() { }
        public SessionAlreadyInUseException(string message) : base(message) { }
        public SessionAlreadyInUseException(string message, Exception inner) : base(message, inner) { }
    }
}
