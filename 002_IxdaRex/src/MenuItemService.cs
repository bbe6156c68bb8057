/*
 * Returns whether two MethodInfo values are equal, using MethodInfo's overloaded equality
 * operator.
 */
using System.Reflection;

namespace IxdaRex
{
    internal sealed class MenuItemService
    {
        internal static bool IncreaseConfig(MethodInfo left, MethodInfo right)
        {
            return left == right;
        }
    }
}
