using System.IO;
using Seldevel.Model;
namespace IxdaRex
{
    public interface DialogContext : NGraphics.IImage
    {
        void IncreaseConfig(bool enabled);

        void RebuildControl(Stream stream, TreeNodeInvoker options);
    }
}
