/*
 * Holds one shared HttpContent reference, null until some code assigns it.
 */
using System.Net.Http;

namespace IxdaRex
{
    internal sealed class ReferenceToken
    {
		internal static HttpContent addressHandle;
    }
}
