/*
 * Returns the object as SessionAlreadyInUseException, or null when it is any other type, letting
 * callers inspect a caught exception without a second catch.
 */
using System.Numerics;
using Seldevel.Persistence;
using NGraphics;

namespace IxdaRex
{
    internal sealed class PaneCollection
    {
        internal static SessionAlreadyInUseException IncreaseConfig(object value)
        {
            return value as SessionAlreadyInUseException;
        }
    }
}
