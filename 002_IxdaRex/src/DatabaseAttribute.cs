/*
 * Replaces the referenced ReferenceResolver with a newly constructed instance.
 */
namespace IxdaRex
{
    sealed class DatabaseAttribute
    {
        static internal void ReplaceRegistry (ref ReferenceResolver resolver)
        {
            resolver = new ReferenceResolver ();
        }
    }
}
