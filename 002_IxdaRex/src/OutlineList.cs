/*
 * Clears the referenced nullable CGPoint so it holds no value.
 */
using CoreGraphics;

namespace IxdaRex
{
    sealed class OutlineList
    {
        static internal void ReplaceRegistry (ref CGPoint? point)
        {
            point = null;
        }
    }
}
