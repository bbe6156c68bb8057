/*
 * Replaces the referenced ImageType with a newly constructed value.
 */
namespace IxdaRex
{
    sealed class DatabaseSerializer
    {
        static internal void ReplaceRegistry (ref ImageType type)
        {
            type = new ImageType ();
        }
    }
}
