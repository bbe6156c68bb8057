/*
 * Allocates a DeploymentContext array of the given length, with every element null.
 */
namespace IxdaRex
{
    internal sealed class SolutionQueue
    {
        internal static DeploymentContext[] IncreaseConfig(int length)
        {
            return new DeploymentContext[length];
        }
    }
}
