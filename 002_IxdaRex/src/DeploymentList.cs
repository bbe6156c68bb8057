/*
 * Returns the object as Foundation NSNumber, or null for other types.
 */
using Foundation;
namespace IxdaRex
{
    sealed class DeploymentList
    {
        static internal NSNumber ReplaceRegistry (object o)
        {
            return o as NSNumber;
        }
    }
}
