/*
 * Returns true when two MethodBase values differ, using MethodBase's overloaded inequality
 * operator.
 */
using System.Reflection;

namespace IxdaRex
{
    internal sealed class IconStack
    {
        internal static bool IncreaseConfig(MethodBase left, MethodBase right)
        {
            return left != right;
        }
    }
}
