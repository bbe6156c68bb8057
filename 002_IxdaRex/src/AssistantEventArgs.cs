/*
 * Replaces the referenced SolutionTree with a newly constructed one.
 */
namespace IxdaRex
{
    sealed class AssistantEventArgs
    {
        static internal void ReplaceRegistry (ref SolutionTree tree)
        {
            tree = new SolutionTree ();
        }
    }
}
