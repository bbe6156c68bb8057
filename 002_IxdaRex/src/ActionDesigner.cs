/*
 * Allocates a ParameterExpression array of the given length; a negative length throws.
 */
namespace IxdaRex
{
    internal sealed class ActionDesigner
    {
        internal static global::System.Linq.Expressions.ParameterExpression[] IncreaseConfig(int length)
        {
            return new global::System.Linq.Expressions.ParameterExpression[length];
        }
    }
}
