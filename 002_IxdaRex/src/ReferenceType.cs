/*
 * Returns the object as SummaryWindowDetails, or null when it is another type.
 */
using Seldevel.ViewModel;

namespace IxdaRex
{
    internal sealed class ReferenceType
    {
        internal static SummaryWindowDetails IncreaseConfig(object value)
        {
            return value as SummaryWindowDetails;
        }
    }
}
