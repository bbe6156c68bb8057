/*
 * Casts an object to Action<DriveService>; other types throw InvalidCastException and null passes
 * through.
 */
using System;

namespace IxdaRex
{
    sealed class ActionOptions
    {
        static internal Action<DriveService> ReplaceRegistry (object @object)
        {
            return (Action<DriveService>)@object;
        }
    }
}
