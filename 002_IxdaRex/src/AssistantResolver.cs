/*
 * Allocates a string array of the given length with every element null.
 */
namespace IxdaRex
{
    internal static class AssistantResolver
    {
        internal static string[] IncreaseConfig(int length)
        {
            return new string[length];
        }
    }
}
