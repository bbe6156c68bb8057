
/*
 * Allocates a CSharpArgumentInfo array for the C# runtime binder; every slot starts null until the
 * caller fills it.
 */
namespace IxdaRex
{
    internal sealed class ResourceScope
    {
        internal static Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] IncreaseConfig(int length)
        {
            return new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[length];
        }
    }
}
