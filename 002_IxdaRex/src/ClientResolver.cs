/*
 * Holds one static array of DateTime values shared across the process.
 */
using System;
namespace IxdaRex
{
    internal sealed class ClientResolver
    {
        internal static DateTime[] managerMap;
    }
}
