/*
 * Allocates an IHost array of count default elements; a negative count throws.
 */
using Seldevel.Model;

namespace IxdaRex
{
    sealed class AssistantStream
    {
        static internal IHost[] ReplaceRegistry (int count)
        {
            return new IHost [count];
        }
    }
}
