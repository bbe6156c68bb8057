/*
 * Returns whether the left decimal is greater than or equal to the right.
 */
namespace IxdaRex
{
    internal sealed class LineInfo
    {
        internal static bool IncreaseConfig(decimal left, decimal right)
        {
            return left >= right;
        }
    }
}
