/*
 * Returns the object as ControlLayout, or null when it is another type.
 */
namespace IxdaRex
{
    sealed class Component
    {
        static internal ControlLayout ReplaceRegistry (object componentHolder)
        {
            return componentHolder as ControlLayout;
        }
    }
}
