/*
 * Holds one shared IPAddress in a static field, null until assigned.
 */
using System.Net;

namespace IxdaRex
{
    internal sealed class PageScope
    {
        internal static IPAddress addressHandle;
    }
}
