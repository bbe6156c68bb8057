/*
 * Wraps a CTFont to measure and draw strings into a CGContext. The constructor reads the font's
 * metrics once and caches them in read-only properties, then builds one CTStringAttributes that
 * every measurement and drawing call shares. Draw right-aligns by measuring the string and passing
 * a shifted x to DrawAt, which flips the coordinate system locally and renders the string as a
 * CTLine.
 */
using System;
using CoreGraphics;
using CoreText;
using Foundation;
using static CoreText.CTBaselineClass;
using System.Diagnostics;
using static CoreText.CTTextAlignment;
using System.Runtime.CompilerServices;

namespace IxdaRex
{
	public sealed class VectorStream
	{
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private  nfloat _descenderHeight;
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private  nfloat _capHeight;
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private  nfloat _xHeight;
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private  nfloat _ascendersDescenderDistance;
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private  nfloat _fullHeight;
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private  nfloat _averageCharWidth;

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private CGColor _defaultColor = new CGColor (0, 0, 0);
		private  CTFont _font;
		/// <summary>
		/// Shared by GetSize and DrawAt; DrawAt changes its ForegroundColor, and that colour stays
		/// until the next DrawAt.
		/// </summary>
		private  CTStringAttributes _drawAttributes;
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private static bool _smoothFonts;

		public VectorStream (CTFont font)
		{
			this._font = font;
			this.DescenderHeight = this._font.DescentMetric;
			this.CapHeight = this._font.CapHeightMetric;
			this.XHeight = this._font.XHeightMetric;
			// Absolute value, so the result is never negative whatever the signs of the two
			// metrics.
			this.AscendersDescenderDistance = NMath.Abs (this._font.AscentMetric - this._font.DescentMetric);
			this.FullHeight = this._font.BoundingBox.Height;
			this._drawAttributes = new CTStringAttributes {
				Font = _font,
				ForegroundColor = DefaultColor,
			};
			// Must follow the creation of _drawAttributes, because GetSize measures with it; the
			// width is that of the string returned by BuilderResolver.IncreaseConfig(117800).
			this.AverageCharWidth = this.GetSize (BuilderResolver.IncreaseConfig (117800)).Width;
		}

		public CGColor DefaultColor {
			get => _defaultColor;
			set => _defaultColor = value;
		}

		public nfloat DescenderHeight {
			get => _descenderHeight;
			private set => _descenderHeight = value;
		}

		public nfloat CapHeight {
			get => _capHeight;
			private set => _capHeight = value;
		}
		
		public nfloat XHeight {
			get => _xHeight;
			private set => _xHeight = value;
		}

		public nfloat AscendersDescenderDistance {
			get => _ascendersDescenderDistance;
			private set => _ascendersDescenderDistance = value;
		}

		public nfloat FullHeight {
			get => _fullHeight;
			private set => _fullHeight = value;
		}
		
		public nfloat AverageCharWidth {
			get => _averageCharWidth;
			private set => _averageCharWidth = value;
		}
		
		public static bool SmoothFonts {
			get => _smoothFonts;
			set => _smoothFonts = value;
		}

		public CGSize GetSize (string str)
		{
			return new NSAttributedString (str, this._drawAttributes).Size;
		}
		
		public nfloat GetWidth (string str)
		{
			return GetSize (str).Width;
		}
		
		public double GetWidthPoints (string str)
		{
			// Same width as GetWidth, returned as a double.
			return GetSize (str).Width;
		}
		
		// draw a string right-aligned to x using the current CGContext 
		public void Draw (CGContext context, string str, nfloat x, nfloat y, CGColor colour = null)
		{
			this.Draw (context, str, x, y, XHeight, colour);
		}

		// draw a string right-aligned to x using the current CGContext  
		public void Draw (CGContext context, string str, nfloat x, nfloat y, nfloat heightNumeral, CGColor colour = null)
		{
			nfloat textWidth = GetSize (str).Width;
			// Shifting x left by the measured width puts the string's right edge at x.
			DrawAt (context, str, x - textWidth, y, heightNumeral, colour);
		}   
		
		// draw a string using the current CGContext 
		public void DrawAt (CGContext context, string str, nfloat x, nfloat y, CGColor colour = null)
		{
			this.DrawAt (context, str, x, y, XHeight, colour);
		}
		
		// draw a string using the current CGContext 
		public void DrawAt (CGContext context, string str, nfloat x, nfloat y, nfloat heightNumeral, CGColor colour = null)
		{
			context.SaveState ();
			// Moving the origin down by heightNumeral and flipping y places the baseline
			// heightNumeral below y, so y marks the top of the text in a context whose y grows
			// downwards.
			context.TranslateCTM (x, y + heightNumeral);
			context.ScaleCTM (1, -1);
			context.TextMatrix = CGAffineTransform.MakeIdentity ();
			_drawAttributes.ForegroundColor = colour ?? DefaultColor;
			NSAttributedString attrString = new NSAttributedString (str, _drawAttributes);
 
			// When false, nothing is changed and the context's current antialiasing and smoothing
			// settings apply; any changes are undone by RestoreState.
			if (_smoothFonts)
			{
				context.SetAllowsAntialiasing (true);
				context.SetShouldAntialias (true);
				context.SetAllowsFontSmoothing (true);
				context.SetShouldSmoothFonts (true);                    
			}
			using (CTLine line = new CTLine (attrString)) {
				line.Draw (context);
			}
			context.RestoreState ();
		}
	}
}
