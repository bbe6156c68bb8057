/*
 * Two-member enum; addressHandle is 0, so it is also the default value.
 */
namespace IxdaRex
{
    public enum NetworkLoader
    {
		addressHandle = 0,
        idHeader = 1
    }
}
