/*
 * Factory signature that builds an NGraphics IImageCanvas of the given Size.
 */
using NGraphics;

namespace WebInterface
{
    public delegate IImageCanvas CanvasCreationDelegate( Size size );
}
