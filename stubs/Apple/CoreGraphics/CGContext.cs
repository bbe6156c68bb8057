// Stand-in for Apple's CoreGraphics drawing types (CGContext, CGPath, CGAffineTransform) as
// Xamarin.Mac binds them (host; draws nothing). Drawing calls do nothing.
using System;

namespace CoreGraphics
{
	public enum CGPathDrawingMode
	{
		Stroke = 2,
	}

	public struct CGAffineTransform
	{
		public nfloat xx, yx, xy, yy, x0, y0;

		public CGAffineTransform (nfloat xx, nfloat yx, nfloat xy, nfloat yy, nfloat x0, nfloat y0)
		{
			this.xx = xx;
			this.yx = yx;
			this.xy = xy;
			this.yy = yy;
			this.x0 = x0;
			this.y0 = y0;
		}

		public static CGAffineTransform MakeIdentity () => new CGAffineTransform (1, 0, 0, 1, 0, 0);
	}

	public class CGPath : IDisposable
	{
		public void MoveToPoint (CGPoint point) { }
		public void MoveToPoint (nfloat x, nfloat y) { }
		public void AddLineToPoint (CGPoint point) { }
		public void AddLineToPoint (nfloat x, nfloat y) { }

		public void Dispose () { }
	}

	public class CGContext : IDisposable
	{
		internal CGContext () { }

		public CGAffineTransform TextMatrix { get; set; }

		public void SaveState () { }
		public void RestoreState () { }

		public void TranslateCTM (nfloat tx, nfloat ty) { }
		public void ScaleCTM (nfloat sx, nfloat sy) { }
		public void RotateCTM (nfloat angle) { }
		public void ConcatCTM (CGAffineTransform transform) { }

		public void SetAllowsAntialiasing (bool allowsAntialiasing) { }
		public void SetShouldAntialias (bool shouldAntialias) { }
		public void SetAllowsFontSmoothing (bool allows) { }
		public void SetShouldSmoothFonts (bool shouldSmoothFonts) { }

		public void SetFillColor (CGColor color) { }
		public void SetStrokeColor (CGColor color) { }
		public void SetLineWidth (nfloat w) { }
		public void SetLineDash (nfloat phase, nfloat [] lengths) { }

		public void MoveTo (nfloat x, nfloat y) { }
		public void AddLineToPoint (nfloat x, nfloat y) { }
		public void AddLines (CGPoint [] points) { }
		public void AddRect (CGRect rect) { }
		public void AddEllipseInRect (CGRect rect) { }
		public void AddPath (CGPath path) { }

		public void FillRect (CGRect rect) { }
		public void FillPath () { }
		public void StrokePath () { }
		public void DrawPath (CGPathDrawingMode mode) { }
		public void StrokeRectWithWidth (CGRect rect, nfloat width) { }
		public void StrokeEllipseInRect (CGRect rect) { }

		public void ClipToRect (CGRect rect) { }
		public void EOClip () { }

		public void Dispose () { }
	}
}
