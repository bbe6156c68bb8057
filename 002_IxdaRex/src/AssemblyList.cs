/*
 * Allocates an array of count ParameterExpression slots, each null at first.
 */
using System.Linq.Expressions;

namespace IxdaRex
{
    sealed class AssemblyList
    {
        static internal ParameterExpression[] ReplaceRegistry (int count)
        {
            return new ParameterExpression [count];
        }
    }
}
