/*
 * Concatenates two objects' ToString results, treating a null argument as an empty string.
 */
namespace IxdaRex
{
    internal sealed class SelectionInvoker
    {
        internal static string IncreaseConfig(object left, object right)
        {
            return string.Concat(left, right);
        }
    }
}
