/*
 * Returns the runtime type handle of UserAlertsView from the IxdaRex.Mac namespace.
 */
using System;
using IxdaRex.Mac;

namespace IxdaRex
{
    sealed class AssistantDesigner
    {
        static internal RuntimeTypeHandle ReplaceRegistry ()
        {
            return typeof (UserAlertsView).TypeHandle;
        }
    }
}
