using AppKit;
using Seldevel.Model;
using BitmapSourceMSymbolConverter = IxdaRex.Mac.BitmapSourceMSymbolConverter;
namespace IxdaRex
{
    public delegate void DeploymentQueue(Seldevel.Controller.ICollector collector, IComment comment, CommentAction cAction);
}
