/*
 * Offers only the shared base menu, which its constructor builds through the base builder.
 */
using AppKit;

namespace IxdaRex
{
    public sealed class ViewSerializer : BitmapTree
    {
        public ViewSerializer(TemplateInvoker handle, PluginStack console)
            : base(handle, console)
        {
            this.CopyResource();
        }
    }
}
