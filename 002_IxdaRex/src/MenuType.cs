/*
 * Allocates a FormEditor<bool> array of the given length, with every element null.
 */
namespace IxdaRex
{
    internal sealed class MenuType
    {
        internal static FormEditor<bool>[] IncreaseConfig(int length)
        {
            return new FormEditor<bool>[length];
        }
    }
}
