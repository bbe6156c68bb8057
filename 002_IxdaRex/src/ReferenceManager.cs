/*
 * Returns the runtime type handle of UserAlertsView, fixed when the code is compiled, with no
 * lookup by name.
 */
using System;
using Foundation;
using AppKit;
using IxdaRex.Mac;

namespace IxdaRex
{
    internal sealed class ReferenceManager
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(UserAlertsView).TypeHandle;
        }
    }
}
