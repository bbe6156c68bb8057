/*
 * Returns a DeviceFactory array's length as nuint; a null array throws.
 */
using System;

namespace IxdaRex
{
    sealed class ConditionFactory
    {
        static internal nuint ReplaceRegistry (DeviceFactory[] array)
        {
            return (nuint)array.Length;
        }
    }
}
