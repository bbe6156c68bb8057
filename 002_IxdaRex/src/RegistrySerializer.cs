/*
 * Compares two strings by ordinal value; two nulls are equal.
 */
using System.Numerics;

namespace IxdaRex
{
    internal sealed class RegistrySerializer
    {
        internal static bool IncreaseConfig(string left, string right)
        {
            return left == right;
        }
    }
}
