/*
 * Allocates a DeviceDesigner array of count default elements; a negative count throws.
 */
namespace IxdaRex
{
    sealed class ActionContext
    {
        static internal DeviceDesigner[] ReplaceRegistry (int count)
        {
            return new DeviceDesigner [count];
        }
    }
}
