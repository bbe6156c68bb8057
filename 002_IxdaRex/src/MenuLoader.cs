
/*
 * Allocates a FormEditor<Component> array of the given length, with every element null.
 */
namespace IxdaRex
{
    internal sealed class MenuLoader
    {
        internal static FormEditor<Component>[] IncreaseConfig(int length)
        {
            return new FormEditor<Component>[length];
        }
    }
}
