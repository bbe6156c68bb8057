/*
 * Allocates an array of IHost interface references of the given length; every slot starts null,
 * and a negative length throws OverflowException.
 */
using System.Net.NetworkInformation;
using Seldevel.Model;
using Seldevel.Controller;
using Seldevel.Settings;

namespace IxdaRex
{
    internal sealed class OutlineManager
    {
        internal static IHost[] IncreaseConfig(int length)
        {
            return new IHost[length];
        }
    }
}
