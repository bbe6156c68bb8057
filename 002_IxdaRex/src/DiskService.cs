/*
 * Returns the object as TraceWindowDetails, or null for any other type.
 */
using Seldevel.ViewModel;

namespace IxdaRex
{
    sealed class DiskService
    {
        static internal TraceWindowDetails ReplaceRegistry (object o)
        {
            return o as TraceWindowDetails;
        }
    }
}
