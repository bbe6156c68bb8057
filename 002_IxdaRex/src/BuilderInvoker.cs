/*
 * Keeps one static System.Net.Http.HttpContent reference shared by every caller.
 */
namespace IxdaRex
{
    internal sealed class BuilderInvoker
    {
        internal static System.Net.Http.HttpContent managerMap;
    }
}
