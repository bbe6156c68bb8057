/*
 * Returns unchanged what OutlineSite.ExitOptions gives for the two OutlineSite arguments.
 */
namespace IxdaRex
{
    sealed class EditorOptions
    {
        static internal bool ReplaceRegistry (OutlineSite left, OutlineSite right)
        {
            return OutlineSite.ExitOptions (left, right);
        }
    }
}
