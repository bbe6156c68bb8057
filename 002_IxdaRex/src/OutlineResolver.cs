using System;

namespace IxdaRex
{
    /// <summary>
    /// Exception type with the three standard constructors: none, message, and message with inner
    /// exception.
    /// </summary>
    public sealed class OutlineResolver : Exception
    {
        public OutlineResolver() : base()
        {

        }

        public OutlineResolver(string message) : base(message)
        {
        }

        public OutlineResolver(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
