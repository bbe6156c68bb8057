/*
 * Clears the referenced nullable ushort so that HasValue becomes false.
 */
namespace IxdaRex
{
    sealed class AssistantType
    {
        static internal void ReplaceRegistry (ref ushort? a)
        {
            a = null;
        }
    }
}
