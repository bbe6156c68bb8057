/*
 * Casts an object to UserAlertsView; other types throw InvalidCastException.
 */
using IxdaRex.Mac;

namespace IxdaRex
{
    sealed class GroupContext
    {
        static internal UserAlertsView ReplaceRegistry (object o)
        {
            return (UserAlertsView)o;
        }
    }
}
