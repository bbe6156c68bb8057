/*
 * Resets the referenced token to a default CancellationToken, which can never be canceled.
 */
namespace IxdaRex
{
    sealed class BookmarkOptions
    {
        static internal void ReplaceRegistry (ref System.Threading.CancellationToken cancellationToken)
        {
            cancellationToken = new System.Threading.CancellationToken ();
        }
    }
}
