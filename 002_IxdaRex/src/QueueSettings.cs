/*
 * Returns the runtime type handle of the closed interface IDictionary<string, object>, which is
 * the interface ExpandoObject implements.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace IxdaRex
{
    internal sealed class QueueSettings
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(IDictionary<string, object>).TypeHandle;
        }
    }
}
