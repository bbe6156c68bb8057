/*
 * Returns the object as AuthExecuteBadReturnCodeException, or null when it is any other type, so
 * callers can test an exception without catching a cast error.
 */
using Mono.Unix;
using IxdaRex.Mac;
using IxdaRex;

namespace IxdaRex
{
    internal sealed class MenuStream
    {
        internal static AuthExecuteBadReturnCodeException IncreaseConfig(object value)
        {
            return value as AuthExecuteBadReturnCodeException;
        }
    }
}
