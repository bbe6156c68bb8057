/*
 * Declares a void callback over an ICollector, an IComment and a CommentAction.
 */
using AppKit;
using Seldevel.Model;
namespace IxdaRex
{
    public delegate void DeploymentQueue(Seldevel.Controller.ICollector collector, IComment comment, CommentAction cAction);
}
