/*
 * Exception type for a failed settings lookup, offering the three standard Exception constructors.
 */
using System;

namespace Seldevel.Settings
{
    internal sealed class SettingsNotFoundException : Exception
    {
        public SettingsNotFoundException() : base() { }
        public SettingsNotFoundException( string message ) : base( message ) { }
        public SettingsNotFoundException( string message, Exception inner ) : base( message, inner ) { }
    }
}
