/*
 * Returns the object as OutlineLayout, or null for other types.
 */
namespace IxdaRex
{
    sealed class NetworkSettings
    {
        static internal OutlineLayout ReplaceRegistry (object o)
        {
            return o as OutlineLayout;
        }
    }
}
