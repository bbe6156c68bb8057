/*
 * Declares a callback that maps a DeploymentConverter sender and an ActionInfo row to a string.
 */
namespace IxdaRex
{
    public delegate string AssistantSerializer(DeploymentConverter sender, ActionInfo row);
}
