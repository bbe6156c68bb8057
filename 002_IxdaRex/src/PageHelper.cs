/*
 * Casts an object to DialogToken; an object of another type throws InvalidCastException.
 */
using System.Net.NetworkInformation;

namespace IxdaRex
{
    internal sealed class PageHelper
    {
        internal static DialogToken IncreaseConfig(object value)
        {
            return (DialogToken)value;
        }
    }
}
