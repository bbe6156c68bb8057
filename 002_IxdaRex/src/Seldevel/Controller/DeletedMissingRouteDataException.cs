/*
 * Exception type carrying a message and its inner causing exception.
 */
using System;

namespace Seldevel.Controller
{
    public class DeletedMissingRouteDataException : Exception
    {
        public DeletedMissingRouteDataException(string msg, Exception inner) : base(msg, inner) { }
    }
}
