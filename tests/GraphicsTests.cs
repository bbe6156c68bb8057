using System.Drawing;
using System.IO;
using NGraphics;
using Xunit;
using Color = NGraphics.Color;
using Font = NGraphics.Font;
using Pen = NGraphics.Pen;
using Point = NGraphics.Point;
using Size = NGraphics.Size;
using SolidBrush = NGraphics.SolidBrush;

namespace IxdaRex.Tests
{
    public class GraphicsTests
    {
        [Fact]
        public void DrawingIsWrittenAsPngAtTheCanvasScale()
        {
            var canvas = Platforms.Current.CreateImageCanvas(new Size(100, 50), 2, true);
            canvas.FillRectangle(new Rect(new Size(100, 50)), Colors.White);
            canvas.SaveState();
            canvas.Translate(50, 0);
            canvas.FillRectangle(0, 0, 50, 25, new Color(1, 0, 0));
            canvas.RestoreState();
            canvas.DrawPath(new PathOp[] { new MoveTo(0, 40), new LineTo(40, 40) }, new Pen(new Color(0, 0, 1), 4), null);
            var font = new Font("DejaVu Sans", 12);
            var text = canvas.MeasureText("99 ms", font);
            Assert.True(text.Width > 0 && text.Size.Height > 0);
            canvas.DrawText("99 ms", new Point(2, text.Size.Height), font, new SolidBrush(Colors.Black));

            var png = new MemoryStream();
            canvas.GetImage().SaveAsPng(png);
            png.Position = 0;
            using (var image = new Bitmap(png))
            {
                Assert.Equal(new System.Drawing.Size(200, 100), image.Size);
                Assert.Equal(System.Drawing.Color.FromArgb(255, 255, 0, 0), image.GetPixel(150, 10));
                Assert.Equal(System.Drawing.Color.FromArgb(255, 0, 0, 255), image.GetPixel(40, 80));
                Assert.Equal(System.Drawing.Color.FromArgb(255, 255, 255, 255), image.GetPixel(150, 80));
            }
        }
    }
}
