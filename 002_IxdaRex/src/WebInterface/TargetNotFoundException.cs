using System;

namespace WebInterface
{
    /// <summary>
    /// Signals that no monitored target matches a requested key.
    /// </summary>
    sealed class TargetNotFoundException : Exception
    {
        /// <summary>
        /// Standard exception constructors, passing message and inner exception straight to the
        /// base class.
        /// </summary>
        public TargetNotFoundException() : base()
        {
        }

        public TargetNotFoundException(string message) : base(message)
        {
        }

        public TargetNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
