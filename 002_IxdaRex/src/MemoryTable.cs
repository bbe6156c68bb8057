/*
 * Draws the frame of a time graph: a toolbar line, the outline of the graph body with an optional
 * jitter strip, and text labels for the header, graph time, jitter, scale value, a corner label,
 * packet loss and vertical axis captions. The constructor creates one DatabaseProvider from a
 * CTFont, which DrawRect uses both to measure each string and to draw it. Line geometry is stroked
 * inside one saved graphics state, and each rotated axis caption gets its own saved state so its
 * rotation never reaches other drawing.
 */
using System;
using System.Runtime.CompilerServices;
using AppKit;
using CoreGraphics;
using CoreText;
using Foundation;
using LocalizationResources;

namespace IxdaRex
{
	/// <summary>
	/// Time graph frame view that draws the axes and their labels.
	/// </summary>
	public sealed class MemoryTable : DatabaseFactory {
		public DatabaseProvider filterAvailable;

		private static float reserved;

		public MemoryTable(OptionsFactory options, NetworkService service, CommandResolver resolver) : base(options, service, resolver) {
			filterAvailable = new DatabaseProvider (new CTFont (PluginSet.OrderAssistant (2460), StubFactory.OrderAssistant (10.5)));
			// Both values come from measuring a string-table sample with filterAvailable, its
			// height for previousCaption and its width for fontHandle, each combined with a
			// further value, so they follow the chosen font; they are written onto options.lu,
			// while DrawRect reads fields of the same names from ka.lu.
			options.lu.previousCaption = FormInvoker.OrderAssistant (StubDesigner.OrderAssistant (filterAvailable.OrderAssistant (PluginSet.OrderAssistant (2487)).Height, AssistantStream.OrderAssistant (3)));
			options.lu.fontHandle = FormInvoker.OrderAssistant (StubDesigner.OrderAssistant (filterAvailable.OrderAssistant (PluginSet.OrderAssistant (2496)).Width, AssistantStream.OrderAssistant (2)));
		}

		private string HeaderText {
			get { return jy.Host.FullDisplayName + PluginSet.OrderAssistant (1882) + Strings.TimeGraphHopLabel + PluginSet.OrderAssistant (1882) + jy.OrderAssistant; }
		}

		private string GraphTimeText {
			get { return AspectSet.OrderAssistant (Strings.TimeGraphGraphTimeLabel, Seldevel.Utils.TimeSpanParser.ToDisplayString (jy.OrderAssistant)); }
		}

		public float OrderAssistant() {
			// A positive ScaleSampleTimesMS is returned as is; zero or a negative value falls back
			// to eyl().
			return jz.filterAvailable.ScaleSampleTimesMS > 0 ? jz.filterAvailable.ScaleSampleTimesMS : jy.eyl ();
		}

		public override void DrawRect(CGRect dirtyRect) {
			var ctx = NSGraphicsContext.CurrentContext.GraphicsPort;

			// The translation and thin line width set below last only until RestoreState, so the
			// labels drawn afterwards use the untransformed context.
			ctx.SaveState ();

			ctx.TranslateCTM (ContextType.OrderAssistant (0.5f), ContextType.OrderAssistant (0.5f));
			ctx.SetLineWidth (ContextType.OrderAssistant (0.5f));

			//# Toolbar line
			ctx.MoveTo (AssistantStream.OrderAssistant (0), AssistantStream.OrderAssistant (0));
			ctx.AddLineToPoint (Bounds.Width, AssistantStream.OrderAssistant (0));
			ctx.SetStrokeColor (ConfigFactory.OrderAssistant (FileStream.lineHeader));
			ctx.StrokePath ();

			// Graph body
			System.nfloat bottomHalf = SolutionInvoker.OrderAssistant (StubFactory.OrderAssistant (ka.lu.filterAvailable), ContextType.OrderAssistant (2f));
			ctx.MoveTo (TextFileDesigner.OrderAssistant (Bounds.Width, StubFactory.OrderAssistant (ka.lu.fontHandle)), StubFactory.OrderAssistant (ka.lu.previousCaption));
			ctx.AddLineToPoint (StubFactory.OrderAssistant (ka.lu.firstSession), StubFactory.OrderAssistant (ka.lu.previousCaption));
			//# Jitter graph line
			System.nfloat height = AssistantStream.OrderAssistant (0);
			// With the jitter view disabled, height keeps its initial value, so the later label
			// positions and available-space sums that use height get no jitter offset.
			if (ka.JitterView.Enabled) {
				height = StubDesigner.OrderAssistant (ka.JitterView.Bounds.Height, ContextType.OrderAssistant (6f));
				ctx.AddLineToPoint (StubFactory.OrderAssistant (ka.lu.firstSession), StubDesigner.OrderAssistant (StubFactory.OrderAssistant (ka.lu.previousCaption), ka.JitterView.Bounds.Height));
				ctx.AddLineToPoint (TextFileDesigner.OrderAssistant (Bounds.Width, StubFactory.OrderAssistant (ka.lu.fontHandle)), StubDesigner.OrderAssistant (StubFactory.OrderAssistant (ka.lu.previousCaption), ka.JitterView.Bounds.Height));
				ctx.MoveTo (StubFactory.OrderAssistant (ka.lu.firstSession), StubDesigner.OrderAssistant (StubFactory.OrderAssistant (ka.lu.previousCaption), height));
			}
			ctx.AddLineToPoint (StubFactory.OrderAssistant (ka.lu.firstSession), TextFileDesigner.OrderAssistant (StubDesigner.OrderAssistant (Bounds.Height, bottomHalf), StubFactory.OrderAssistant (ka.lu.filterAvailable)));
			ctx.MoveTo (TextFileDesigner.OrderAssistant (StubFactory.OrderAssistant (ka.lu.firstSession), bottomHalf), TextFileDesigner.OrderAssistant (Bounds.Height, StubFactory.OrderAssistant (ka.lu.filterAvailable)));
			ctx.AddLineToPoint (TextFileDesigner.OrderAssistant (Bounds.Width, StubFactory.OrderAssistant (ka.lu.fontHandle)), TextFileDesigner.OrderAssistant (Bounds.Height, StubFactory.OrderAssistant (ka.lu.filterAvailable)));
			ctx.AddLineToPoint (TextFileDesigner.OrderAssistant (Bounds.Width, StubFactory.OrderAssistant (ka.lu.fontHandle)), TextFileDesigner.OrderAssistant (StubDesigner.OrderAssistant (Bounds.Height, bottomHalf), StubFactory.OrderAssistant (ka.lu.filterAvailable)));
			ctx.SetStrokeColor (ConfigFactory.OrderAssistant (FileStream.previousAddress));
			ctx.StrokePath ();

			//# Restore context
			ctx.RestoreState ();

			//# Trace labels
			string header = HeaderText;
			// Each label is measured first and its measured height is passed to the draw call, so
			// placement follows the font.
			CGSize headerSize = filterAvailable.OrderAssistant (header);
			filterAvailable.ProcessNetwork (ctx, header, AssistantStream.OrderAssistant (2), AssistantStream.OrderAssistant (0), headerSize.Height, ConfigFactory.OrderAssistant (FileStream.containerToken));

			string timeText = GraphTimeText;
			CGSize fontSize = filterAvailable.OrderAssistant (timeText);
			filterAvailable.OrderAssistant (ctx, timeText, TextFileDesigner.OrderAssistant (Bounds.Width, AssistantStream.OrderAssistant (2)), AssistantStream.OrderAssistant (0), fontSize.Height, ConfigFactory.OrderAssistant (FileStream.keywordsEnabled));

			if (ka.JitterView.Enabled) {
				string jitterText = FileList.OrderAssistant (ka.JitterView.OrderAssistant, 2).ToString();
				CGSize size = filterAvailable.OrderAssistant (jitterText);
				filterAvailable.OrderAssistant (ctx, jitterText, TextFileDesigner.OrderAssistant (StubFactory.OrderAssistant (ka.lu.firstSession), AssistantStream.OrderAssistant (1)), StubFactory.OrderAssistant (ka.lu.previousCaption), TextFileDesigner.OrderAssistant (size.Height, AssistantStream.OrderAssistant (2)), ConfigFactory.OrderAssistant (FileStream.syncObjectInstance));
			}
			// Multiplying by 100, rounding and dividing by 100 keeps two decimals: 12.3456 becomes
			// 1234.56, rounds to 1235 and shows as 12.35; exact midpoints round to the even
			// neighbour under Math.Round's default.
			string maxTrace = (Math.Round (OrderAssistant () * 100f) / 100d).ToString ();
			CGSize minTextSize = filterAvailable.OrderAssistant (maxTrace);
			filterAvailable.OrderAssistant (ctx, maxTrace, TextFileDesigner.OrderAssistant (StubFactory.OrderAssistant (ka.lu.firstSession), AssistantStream.OrderAssistant (1)), StubDesigner.OrderAssistant (StubFactory.OrderAssistant (ka.lu.previousCaption), height), TextFileDesigner.OrderAssistant (minTextSize.Height, AssistantStream.OrderAssistant (2)), ConfigFactory.OrderAssistant (FileStream.sessionDisposed));

			string cornerText = PluginSet.OrderAssistant (2457);
			CGSize requiredSpace = filterAvailable.OrderAssistant (cornerText);
			System.nfloat labelTop = TextFileDesigner.OrderAssistant (TextFileDesigner.OrderAssistant (Bounds.Height, StubFactory.OrderAssistant (ka.lu.filterAvailable)), requiredSpace.Height);
			double spaceLeft = FormInvoker.OrderAssistant(TextFileDesigner.OrderAssistant(TextFileDesigner.OrderAssistant(labelTop, AssistantStream.OrderAssistant(4)), minTextSize.Height));
			// spaceLeft is derived from the corner label's top and the scale label's height; the
			// corner label is drawn only when it is strictly greater than ka.lu.previousCaption.
			if (spaceLeft > ka.lu.previousCaption) {
				filterAvailable.OrderAssistant (ctx, cornerText, TextFileDesigner.OrderAssistant (StubFactory.OrderAssistant (ka.lu.firstSession), AssistantStream.OrderAssistant (1)), labelTop, TextFileDesigner.OrderAssistant (requiredSpace.Height, AssistantStream.OrderAssistant (2)), ConfigFactory.OrderAssistant (FileStream.userDataCount));
			}

			//# Packet loss
			string lossText = string.Empty;
			// With packet loss graphing off the text stays empty but is still measured and drawn;
			// lossSize is read again only by the packet loss caption, which is skipped in that
			// case.
			if (jz.filterAvailable.GraphPacketLoss) {
				lossText = jz.filterAvailable.LostPacketPc.ToString();
			}
			CGSize lossSize = filterAvailable.OrderAssistant(lossText);
			filterAvailable.ProcessNetwork(ctx, lossText, StubDesigner.OrderAssistant(TextFileDesigner.OrderAssistant(Bounds.Width, StubFactory.OrderAssistant(ka.lu.fontHandle)), AssistantStream.OrderAssistant(2)), StubDesigner.OrderAssistant(StubFactory.OrderAssistant(ka.lu.previousCaption), height), TextFileDesigner.OrderAssistant(lossSize.Height, AssistantStream.OrderAssistant(2)), ConfigFactory.OrderAssistant(FileStream.activeData));

			//# Latency graph axis text
			ctx.SaveState();
			// After this rotation and translation the x and y values below are in the rotated
			// frame rather than view coordinates, until the matching RestoreState.
			ctx.RotateCTM(ContextType.OrderAssistant(-1.5707964f));
			ctx.TranslateCTM(ToolbarInfo.OrderAssistant(Bounds.Height), AssistantStream.OrderAssistant(0));
			// Starts from a value derived from the view height and the scale label height, then
			// subtracts ka.lu.previousCaption, ka.lu.filterAvailable and the jitter height.
			double available = FormInvoker.OrderAssistant(TextFileDesigner.OrderAssistant(Bounds.Height, ProcessSettings.OrderAssistant(minTextSize.Height, AssistantStream.OrderAssistant(2)))) - ka.lu.previousCaption - ka.lu.filterAvailable - FormInvoker.OrderAssistant(height);
			string text = Strings.TimeGraphLatencyAxisLabel;
			CGSize size2 = filterAvailable.OrderAssistant(text);
			// The full caption is tried first and the short one replaces it when too wide; if that
			// is also too wide, the next check fails and nothing is drawn. For example, with 80
			// available, a 95-wide full label and a 40-wide short one, the short label is drawn.
			if (FormInvoker.OrderAssistant (size2.Width) > available) {
				text = Strings.TimeGraphLatencyAxisLabelShort;
				size2 = filterAvailable.OrderAssistant (text);
			}
			if (FormInvoker.OrderAssistant(size2.Width) <= available) {
				// x starts from half of available plus ka.lu.filterAvailable and the scale label
				// height, minus a value derived from the caption width; y and height are rounded
				// to whole units.
				System.nfloat textX = StubFactory.OrderAssistant(available / 2d + ka.lu.filterAvailable + FormInvoker.OrderAssistant(minTextSize.Height) - FormInvoker.OrderAssistant(SolutionInvoker.OrderAssistant(size2.Width, AssistantStream.OrderAssistant(2))));
				System.nfloat textY = StubFactory.OrderAssistant(Math.Round(ka.lu.firstSession - FormInvoker.OrderAssistant(size2.Height) - 2d));
				System.nfloat textHeight = StubFactory.OrderAssistant(Math.Round(FormInvoker.OrderAssistant(TextFileDesigner.OrderAssistant(size2.Height, AssistantStream.OrderAssistant(2)))));
				filterAvailable.ProcessNetwork(ctx, text, textX, textY, textHeight, ConfigFactory.OrderAssistant(FileStream.syncObjectDisposed));
			}
			ctx.RestoreState();

			// Packet loss graph axis text
			if (jz.filterAvailable.GraphPacketLoss)
			{
				ctx.SaveState();
				ctx.RotateCTM(ContextType.OrderAssistant(1.5707964f));
				ctx.TranslateCTM(AssistantStream.OrderAssistant(0), ToolbarInfo.OrderAssistant(Bounds.Width));
				// Same scheme as the latency caption, but it uses the loss text height, the
				// opposite rotation sign and a translation derived from the view width.
				double lossAvailable = FormInvoker.OrderAssistant(TextFileDesigner.OrderAssistant(Bounds.Height, lossSize.Height)) - ka.lu.previousCaption - ka.lu.filterAvailable - FormInvoker.OrderAssistant(height);
				string lossLabel = Strings.TimeGraphPacketLossLabel;
				CGSize lossLabelSize = filterAvailable.OrderAssistant(lossLabel);
				if (FormInvoker.OrderAssistant(lossLabelSize.Width) > lossAvailable)
				{
					lossLabel = Strings.TimeGraphPacketLossLabelShort;
					lossLabelSize = filterAvailable.OrderAssistant(lossLabel);
				}
				if (FormInvoker.OrderAssistant(lossLabelSize.Width) <= lossAvailable)
				{
					System.nfloat lossX = StubFactory.OrderAssistant(Math.Round(lossAvailable / 2d - FormInvoker.OrderAssistant(SolutionInvoker.OrderAssistant(lossLabelSize.Width, AssistantStream.OrderAssistant(2))) + FormInvoker.OrderAssistant(lossSize.Height) + ka.lu.previousCaption + FormInvoker.OrderAssistant(height)));
					System.nfloat lossY = StubFactory.OrderAssistant(Math.Round(ka.lu.fontHandle / 2d - FormInvoker.OrderAssistant(SolutionInvoker.OrderAssistant(lossLabelSize.Height, AssistantStream.OrderAssistant(2)))));
					System.nfloat lossHeight = StubFactory.OrderAssistant(Math.Round(FormInvoker.OrderAssistant(TextFileDesigner.OrderAssistant(lossLabelSize.Height, AssistantStream.OrderAssistant(2)))));
					filterAvailable.ProcessNetwork(ctx, lossLabel, lossX, lossY, lossHeight, ConfigFactory.OrderAssistant(FileStream.optionsMap));
				}
				ctx.RestoreState();
			}
		}
	}
}
