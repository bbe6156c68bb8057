/*
 * Returns whether two Version values are equal by their components, not by reference.
 */
using System;

namespace IxdaRex
{
    internal sealed class MenuItemSite
    {
        internal static bool IncreaseConfig(Version left, Version right)
        {
            return left == right;
        }
    }
}
