/*
 * Holds the values for one latency bar and renders it into a CGContext. Every value is set through
 * a write-only property that stores it and calls the invalidate callback given to the constructor
 * only when the value changed, so redraws are requested only on real changes. Draw reads those
 * fields and paints, in order: background, critical and warn zones, an inactive overlay or a
 * packet-loss bar, an optional min/max range line, an average circle, a cross for the current
 * sample, and a stroked line that is either vertical through the average or joins the previous
 * hop, the average and the next hop.
 */
using System;
using System.Linq;
using CoreGraphics;
using Seldevel.Settings;
using IxdaRex;
using CoreText;

namespace IxdaRex
{
	public sealed class ToolboxOptions
	{
		private float average;

		private ActionService previousHop;
		private ActionService nextHop;
		private bool drawLoss;

		private bool drawFullLoss;
		private long sampleCount;

		private float current;

		private float minimum;
		private float maximum;
		private float defaultScale;

		private bool isInactive;

		private float packetLoss;

		private readonly CGColor backgroundColor = VectorStack.IncreaseConfig(Bookmark.DarkLineColor);

		private readonly CGColor criticalColor = VectorStack.IncreaseConfig(Bookmark.TaskOutputColor);
		private readonly CGColor warnColor = VectorStack.IncreaseConfig(Bookmark.TaskStatusBarBackgroundColor);
		private readonly CGColor inactiveColor = VectorStack.IncreaseConfig(Bookmark.Black25);
		private readonly CGColor rangeColor = VectorStack.IncreaseConfig(Bookmark.BookMarkColor);
		private readonly CGColor lossFillColor = VectorStack.IncreaseConfig(Bookmark.PacketLossColor);
		private readonly CGColor lossBorderColor = VectorStack.IncreaseConfig(Bookmark.ExternalColor);
		private readonly CGColor latencyColor = VectorStack.IncreaseConfig(Bookmark.ColoredSleepColor);

		private readonly CGColor currentColor = VectorStack.IncreaseConfig(Bookmark.CertificateColor);

		/// <summary>
		/// Invoked on every changed value, so it must be non-null before any setter runs.
		/// </summary>
		private System.Action invalidate;

		public ToolboxOptions(System.Action invalidateSize)
		{
			invalidate = invalidateSize;
		}

		private static VectorStream labelFont = new VectorStream(new CTFont(BuilderResolver.IncreaseConfig(2590), ComponentProvider.IncreaseConfig(16.0f)));

		/// <summary>
		/// Uses !=, so assigning NaN over NaN still counts as a change and invalidates each time.
		/// </summary>
		private void SetValue(ref float valOut, float valIn)
		{
			if (valOut != valIn)
			{
				valOut = valIn;
				invalidate();
			}
		}

		private void SetValue(ref long valOut, long valIn)
		{
			if (valOut != valIn)
			{
				valOut = valIn;
				invalidate();
			}
		}

		public float Average { set => SetValue(ref average, value); }

		public ActionService PreviousHop
		{
			set
			{
				// The hop is replaced and invalidate called only when
				// ActionService.IncreaseConfig(old, new, ActivatorProvider.MinimumScale) returns
				// false.
				if (!ActionService.IncreaseConfig(this.previousHop, value, ActivatorProvider.MinimumScale))
				{
					previousHop = value;
					invalidate();
				}
			}
		}

		public ActionService NextHop
		{
			set
			{
				if (!ActionService.IncreaseConfig(this.nextHop, value, ActivatorProvider.MinimumScale))
				{
					nextHop = value;
					invalidate();
				}
			}
		}

		public bool DrawLoss
		{
			set
			{
				if (drawLoss != value)
				{
					drawLoss = value;
					invalidate();
				}
			}
		}

		public bool DrawFullLoss
		{
			set
			{
				if (drawFullLoss != value)
				{
					drawFullLoss = value;
					invalidate();
				}
			}
		}

		public long SampleCount { set => SetValue(ref sampleCount, value); }

		public float Current { set => SetValue(ref current, value); }

		public float Minimum { set => SetValue(ref minimum, value); }

		public float Maximum { set => SetValue(ref maximum, value); }

		public float Scale { set => SetValue(ref defaultScale, value); }

		public bool IsInactive
		{
			set
			{
				if (isInactive != value)
				{
					isInactive = value;
					invalidate();
				}
			}
		}

		public float PacketLoss { set => SetValue(ref packetLoss, value); }

		public void Draw(bool verticalLine, CGContext context, CGRect rect, DisplaySettings settings)
		{
			// A positive ScaleSampleTimesMS overrides the stored scale. All x positions are value
			// / scale * width: with scale 100, LatencyLevelCritical 80 and a 200-wide rect the
			// critical zone is 160 wide.
			float scale = this.defaultScale;
			if (settings.ScaleSampleTimesMS > 0)
			{
				scale = settings.ScaleSampleTimesMS;
			}
			context.SetFillColor(this.backgroundColor);
			context.FillRect(rect);
			context.SetFillColor(this.criticalColor);
			context.FillRect(new CGRect(0, 0, (settings.LatencyLevelCritical / scale) * rect.Width, rect.Height));
			// Painted after the critical zone, so it covers the left part of it wherever the two
			// overlap.
			context.SetFillColor(this.warnColor);
			context.FillRect(new CGRect(0, 0, (settings.LatencyLevelWarn / scale) * rect.Width, rect.Height));
			if (this.isInactive)
			{
				context.SetFillColor(this.inactiveColor);
				context.FillRect(rect);
			}
			if (!this.isInactive)
			{
				// The loss bar is drawn when DrawLoss is set and either the stored scale is zero
				// or PacketLoss is a positive number that is below 100 or DrawFullLoss allows a
				// full bar.
				if (this.drawLoss && this.defaultScale == 0f || this.drawLoss && !float.IsNaN(this.packetLoss) && this.packetLoss > 0f && (this.drawFullLoss || this.packetLoss < 100f))
				{
					context.SetFillColor(this.lossFillColor);
					float lossFraction;
					// Zero when loss graphing is off or LostPacketPc is not positive, which also
					// keeps the division below from using a zero or negative divisor.
					if (!settings.GraphPacketLoss || settings.LostPacketPc <= 0)
					{
						lossFraction = 0f;
					}
					else
					{
						// For example, PacketLoss 25 with LostPacketPc 50 gives 0.5, a bar half
						// the rect width.
						lossFraction = this.packetLoss / settings.LostPacketPc;
					}
					// Inset 2 from top and bottom so the bar sits inside the row.
					CGRect lossRect = new CGRect(0, 2, lossFraction * rect.Width, rect.Height - 4);
					context.FillRect(lossRect);
					context.SetStrokeColor(this.lossBorderColor);
					context.StrokeRectWithWidth(lossRect.Inset(1, 1), 1);
					context.SaveState();
					context.ClipToRect(lossRect);
					context.RestoreState();
				}
			}
			nfloat middleY = rect.Height / 2f;
			// The marker diameter is 40% of the height; for height 50, radius is 10 and diameter
			// 20, and usableWidth is width minus 20 so a marker at the full scale still fits
			// inside the rect.
			nfloat radius = (rect.Height * 0.4f) / 2f;
			nfloat diameter = radius * 2f;
			nfloat usableWidth = rect.Width - diameter;
			// Caps the circle at 30 points however tall the row is.
			nfloat circleSize = NMath.Min(diameter, 30f);
			if (settings.DrawLineToShowMinMaxRange)
			{
				if (!float.IsNaN(this.minimum))
				{
					if (!float.IsNaN(this.maximum))
					{
						// A range that is NaN at either end or zero at both ends draws nothing.
						if (this.minimum != 0f || this.maximum != 0f)
						{
							// Ticks reach 0.8 radius above and below the middle, and the same
							// amount shifts each x to the right.
							nfloat tick = radius * 0.8f;
							nfloat minX = usableWidth * (this.minimum / scale) + tick;
							context.MoveTo(minX, middleY - tick);
							context.AddLineToPoint(minX, middleY + tick);
							nfloat maxX = usableWidth * (this.maximum / scale) + tick;
							context.MoveTo(maxX, middleY - tick);
							context.AddLineToPoint(maxX, middleY + tick);
							context.MoveTo(minX, middleY);
							context.AddLineToPoint(maxX, middleY);
							context.SetStrokeColor(this.rangeColor);
							context.DrawPath(CGPathDrawingMode.Stroke);
						}
					}
				}
			}
			if (!float.IsNaN(this.average))
			{
				CGPoint origin = new CGPoint(usableWidth * (this.average / scale), middleY - radius);
				// Centers the capped circle inside the diameter-sized square; the offset is zero
				// whenever the diameter is 30 or less.
				nfloat offset = (diameter - circleSize) / 2f;
				CGPoint circleOrigin = new CGPoint(origin.X + offset, origin.Y + offset);
				context.SetLineWidth(1.4f);
				context.SetStrokeColor(this.latencyColor);
				context.StrokeEllipseInRect(new CGRect(circleOrigin, new CGSize(circleSize, circleSize)));
			}
			if (!float.IsNaN(this.current) && this.current > 0f)
			{
				nfloat markX = usableWidth * (this.current / scale);
				nfloat markY = middleY - radius;
				using (CGPath path = new CGPath ())
				{
					path.MoveToPoint(markX, markY);
					// Two diagonals across a diameter-sized square starting at the current value
					// form an X.
					path.AddLineToPoint(markX + diameter, markY + diameter);
					path.MoveToPoint(markX, markY + diameter);
					path.AddLineToPoint(markX + diameter, markY);
					context.SetLineWidth(1.4f);
					context.SetStrokeColor(this.currentColor);
					context.AddPath(path);
					context.DrawPath(CGPathDrawingMode.Stroke);
				}
			}
			// Saved so the even-odd clips below are undone by RestoreState before the method
			// returns.
			context.SaveState();
			if (verticalLine)
			{
				if (!float.IsNaN(this.average))
				{
					CGPoint origin = new CGPoint(usableWidth * (this.average / scale), middleY - radius);
					nfloat offset = (diameter - circleSize) / 2f;
					CGPoint circleOrigin = new CGPoint(origin.X + offset, origin.Y + offset);
					context.AddEllipseInRect(new CGRect(circleOrigin, new CGSize(circleSize, circleSize)));
					context.AddRect(rect);
					// Even-odd clipping with the ellipse and the whole rect leaves the inside of
					// the circle excluded, so the line drawn next does not cross the average
					// marker.
					context.EOClip();
					nfloat lineX = circleOrigin.X + circleSize / 2f;
					context.MoveTo(lineX, 0);
					context.AddLineToPoint(lineX, rect.Height);
				}
			}
			else
			{
				if (!float.IsNaN(this.average))
				{
					CGPoint origin = new CGPoint(usableWidth * (this.average / scale), middleY - radius);
					nfloat offset = (diameter - circleSize) / 2f;
					CGPoint circleOrigin = new CGPoint(origin.X + offset, origin.Y + offset);
					context.AddEllipseInRect(new CGRect(circleOrigin, new CGSize(circleSize, circleSize)));
					context.AddRect(rect);
					context.EOClip();
				}
				// Tracks whether a current point exists, so the first point present uses MoveTo
				// and later ones add line segments.
				bool started = false;
				if (this.previousHop != null)
				{
					nfloat x = usableWidth * (this.previousHop.Latency / scale) + radius;
					// The previous hop is placed above the middle by its Distance times the row
					// height, and the next hop below it by the same rule.
					nfloat y = -1 * rect.Height * this.previousHop.Distance + middleY;
					context.MoveTo(x, y);
					started = true;
				}
				if (!float.IsNaN(this.average))
				{
					nfloat x = usableWidth * (this.average / scale) + radius;
					nfloat y = middleY;
					if (started)
					{
						context.AddLineToPoint(x, y);
					}
					else
					{
						context.MoveTo(x, y);
					}
					started = true;
				}
				if (this.nextHop != null)
				{
					nfloat x = usableWidth * (this.nextHop.Latency / scale) + radius;
					nfloat y = rect.Height * this.nextHop.Distance + middleY;
					if (started)
					{
						context.AddLineToPoint(x, y);
					}
					else
					{
						context.MoveTo(x, y);
					}
					started = true;
				}
			}
			context.SetLineWidth(1.4f);
			context.SetStrokeColor(this.latencyColor);
			context.DrawPath(CGPathDrawingMode.Stroke);
			context.RestoreState();
			// Draw disposes the context it was given, so callers must not use it after this call.
			context.Dispose();
		}
	}
}
