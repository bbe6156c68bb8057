/*
 * Extends NGraphics IImage with a bool-taking call and a call taking a stream plus TreeNodeInvoker
 * options.
 */
using System.IO;
using Seldevel.Model;
namespace IxdaRex
{
    public interface DialogContext : NGraphics.IImage
    {
        void IncreaseConfig(bool enabled);

        void RebuildControl(System.IO.Stream stream, TreeNodeInvoker options);
    }
}
