/*
 * Renders a latency report image onto an NGraphics canvas. From top to bottom it draws a header
 * with target details and a threshold legend, a detail table with one row per hop and an embedded
 * stem-bar graph column, one timeline strip per hop in hop-number order, an optional list of dated
 * comments, and a footer. The public overload taking width and a canvas factory adds up the
 * section heights, creates the canvas once at that size, and then draws each section in turn.
 * After each section it translates the canvas down, so every section draws from its own origin.
 * The per-hop strips share the margins in dqd, which FormatStub recomputes from text measurements
 * before drawing each strip.
 */
namespace IxdaRex
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Seldevel;

	using NGraphics;
	using Seldevel.Model;
	using Seldevel.ViewModel;

	/// <summary>
	/// Draws the graph.
	/// </summary>
	public sealed partial class RegistryTree
	{
		#region Fields

		/// <summary>
		/// Margins of a per-hop graph strip, as the drawing code uses them: captionHandle is the
		/// top offset, managerMap is taken off the bottom, categoryInstance is the left offset, and
		/// timerPosition is taken off the right.
		/// </summary>
		public CommandScope dqd;

		/// <summary>
		/// Two fonts built from the same font name: dqe at 12 points for most text, and dqf one
		/// point larger for the target name and IP values in the header.
		/// </summary>
		public Font dqe;
		public Font dqf;

		/// <summary>
		/// licenseManager supplies the per-hop view models and the license mode shown in the
		/// footer; diagnosticsProvider supplies hop results, the target host, the time range and
		/// the latency maximum; displaySettings supplies the latency thresholds and packet-loss
		/// options.
		/// </summary>
		private PluginStack licenseManager;
		private ActivatorProvider diagnosticsProvider;
		private Seldevel.Settings.DisplaySettings displaySettings;

		#endregion

		#region Constructors

		public RegistryTree(ActivatorProvider diagnosticsModelProvider, PluginStack licenseManager, Seldevel.Settings.DisplaySettings generalSettings)
		{
			// Initial margins of 20 each. FormatStub overwrites all four from measured text before
			// every strip, so these values only reach code that reads dqd before the first strip
			// is drawn.
			this.dqd = new CommandScope
			{
				managerMap = 20,
				captionHandle = 2 * 10,
				categoryInstance = 2 * 10,
				timerPosition = 2 * 10
			};
			this.dqe = new Font(BuilderResolver.IncreaseConfig(118560), 12);
			this.dqf = new Font(BuilderResolver.IncreaseConfig(118560), 12 + 1);
			this.licenseManager = licenseManager;
			this.diagnosticsProvider = diagnosticsModelProvider;
			this.displaySettings = generalSettings;
		}

		#endregion Constructors

		#region Delegates

		/// <summary>
		/// The caller decides which canvas implementation is used; the composite ExtractDatabase
		/// overload calls it exactly once, with the final width and the summed height.
		/// </summary>
		public delegate ICanvas PluginDictionary(double width, double height);

		#endregion Delegates

		#region Methods

		#region Public Methods

		/// <summary>
		/// Height of the detail table: the header row, HopCount rows and one further row for the
		/// target-reached line, each DisablePlugin (20) high. For example, HopCount 5 gives (5 + 2)
		/// * 20 = 140.
		/// </summary>
		public double ExtractDatabase()
		{
			return (this.diagnosticsProvider.HopCount + 2) * (this.DisablePlugin());
		}

		/// <param name="width">width for the image</param>
		public void ExtractDatabase(
			double width,
			double upFixedHeight,
			TextFileType perspectives,
			MethodStream displayStates,
			PluginDictionary canvasCreator)
		{
			// Strips are drawn in ascending HopNumber order, whatever order the view models come
			// back in.
			ICollection<AddinConverter> hops = this.licenseManager.GetViewModels();
			var sortedHops =
				hops
					.OrderBy(h => h.HopNumber)
					.ToList();
			double noteHation = 0;
			// Without hops, notations keeps this default; otherwise only the first sorted hop's
			// comments, fetched with true, feed the comment list.
			List<Seldevel.Model.IComment> notations = WindowEditor.managerMap;

			if (sortedHops.Count > 0)
			{
				notations = sortedHops[0].GetVisibleComments(true);
				// Each comment line takes 20 units, so 3 comments reserve 60.
				noteHation = notations.Count * 20;
			}

			double legendHeight = this.CopyResource();
			double downFixedHeight = this.ExtractDatabase();

			double hopsHeights = sortedHops.Count * upFixedHeight;

			double hopValueDisplaysHeight = this.CheckPlugin();

			// Example: header 60, detail table 140, three strips with upFixedHeight 150 (450),
			// footer 22 and three comments (60) give a canvas 732 high.
			double newHeight =
				legendHeight +
				downFixedHeight +
				hopsHeights +
				hopValueDisplaysHeight +
				noteHation;

			// create the image
			ICanvas canvas = canvasCreator(width, newHeight);

			// assign the background
			canvas.SaveState();

			// The whole canvas is filled before any section draws, so areas that no section paints
			// keep this colour.
			CanvasEx.FillRectangle(
				canvas,
				0,
				0,
				width,
				newHeight,
				OptionsResolver.IncreaseConfig(Bookmark.DarkLineColor));

			canvas.RestoreState();

			// The header is drawn at the untranslated origin; the translations that follow build
			// on each other because no state is restored between sections.
			this.EnableFunction(canvas, new Size(width, legendHeight));

			CanvasEx.Translate(canvas, 0, legendHeight);

			this.ExtractDatabase(canvas, new Size(width, downFixedHeight), perspectives, displayStates);

			CanvasEx.Translate(canvas, 0, downFixedHeight);

			// Each strip is drawn at the current origin and then the origin moves down by
			// upFixedHeight. FormatStub's helpers restore their own state, so only these explicit
			// moves accumulate.
			int hopIndex = 0;
			while (hopIndex < sortedHops.Count)
			{
				AddinConverter hop = sortedHops.ElementAt(hopIndex);
				this.FormatStub(hop, canvas, new Size(width, upFixedHeight));
				CanvasEx.Translate(canvas, 0, upFixedHeight);
				hopIndex++;
			}

			if (notations != null)
			{
				// Comments are listed oldest first, one 20-unit line each, showing local time, a
				// separator string and the contents.
				foreach (IComment annotation in notations.OrderBy(c => c.Date))
				{
					string text = annotation.Date.ToLocalTime().ToString() + BuilderResolver.IncreaseConfig(3708) + annotation.Contents;
					canvas.DrawText(text, new Rect(4, 17, width, 20), this.dqe, TextAlignment.Left, null, new SolidBrush(Colors.Black));
					CanvasEx.Translate(canvas, 0, 20);
				}
			}

			// The footer is drawn last, below the comment lines, in a box hopValueDisplaysHeight
			// high.
			this.PublishReference(canvas, new Size(width, hopValueDisplaysHeight));
		}

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Rounds only the rectangle's X and Y, in place, to whole units; the width and height are
		/// left unchanged.
		/// </summary>
		private void ExtractDatabase(ref Rect br)
		{
			br.X = Math.Round(br.X);
			br.Y = Math.Round(br.Y);
		}

		/// <summary>
		/// Measured width of the text in the given font; ContextOptions exposes this with the
		/// canvas and dqe already bound.
		/// </summary>
		protected double IncreaseConfig(ICanvas canvas, Font font, string text)
		{
			return canvas.MeasureText(text, font).Width;
		}

		/// <summary>
		/// Appends a dashed line to path as MoveTo/LineTo pairs: a dash of dashLength, then a gap
		/// of the same length, starting at offset past the start point, with the last dash clipped
		/// at the end. Example: x from 0 to 20 with dash 7 and offset 0 gives dashes 0–7 and 14–20.
		/// If the start plus offset is already at or past the end, nothing is added.
		/// </summary>
		protected void RebuildControl(List<PathOp> path, Point start, Point end, double dashLength, double offset = 0)
		{
			// True when both points share a Y, which makes a horizontal line; any other pair is
			// drawn as a vertical line at start.X, using only the Y values.
			bool useY = start.Y == end.Y;
			double dimStart = useY
				? start.X + offset
				: start.Y + offset;

			double dimEnd = useY ? end.X : end.Y;

			for (double pos = dimStart; pos < dimEnd; pos += dashLength * 2)
			{
				double endPos = Math.Min(pos + dashLength, dimEnd);
				if (useY)
				{
					path.Add(new MoveTo(pos, start.Y));
					path.Add(new LineTo(endPos, start.Y));
				}
				else
				{
					path.Add(new MoveTo(start.X, pos));
					path.Add(new LineTo(start.X, endPos));
				}
			}
		}

		/// <summary>
		/// Calculates the height used for header.
		/// </summary>
		/// <returns>The height used by header.</returns>
		protected double CopyResource()
		{
			// The header height is fixed at 60; EnableFunction also uses it to centre the
			// threshold legend vertically.
			return 60;
		}

		/// <summary>
		/// Draws the header. On the left are three labels in a column that ends at one right edge,
		/// each with its value to the right of it. On the right is a legend: the warning and
		/// critical threshold values above three coloured boxes.
		/// </summary>
		protected void EnableFunction(ICanvas canvas, Size size)
		{
			string str1 = LocalizationResources.Strings.ScreenShotHeaderTargetLabel;
			var str1_sz = canvas.MeasureText(str1, this.dqe);

			string str2 = LocalizationResources.Strings.ScreenShotHeaderIPLabel;
			var str2_sz = canvas.MeasureText(str2, this.dqe);

			string str3 = LocalizationResources.Strings.ScreenShotHeaderSamplesTimed;
			var str3_sz = canvas.MeasureText(str3, this.dqe);

			string targetName = this.diagnosticsProvider.GetTargetHost().PreferredName;
			var targetName_sz = canvas.MeasureText(targetName, this.dqf);

			string targetIP = this.diagnosticsProvider.GetTargetHost().IPAddress.ToString();
			var targetIP_sz = canvas.MeasureText(targetIP, this.dqf);

			string sampleTiming =
				string.Format(
					BuilderResolver.IncreaseConfig(12788),
					this.diagnosticsProvider.TimeRange.FocusStart.ToLocalTime().ToString(BuilderResolver.IncreaseConfig(3928)),
					this.diagnosticsProvider.TimeRange.FocusEnd.ToLocalTime().ToString(BuilderResolver.IncreaseConfig(3928)));

			var str4_sz = canvas.MeasureText(sampleTiming, this.dqe);

			// Half the first label's height serves as the spacing unit throughout the header.
			double strGap = str1_sz.Size.Height / 2;

			// Labels end at textWidth1 because each one starts at textWidth1 minus its own width.
			double textWidth1 = Math.Max(str3_sz.Width, str1_sz.Width) + strGap;

			Rect r1 = new Rect(textWidth1 - str1_sz.Width, str1_sz.Size.Height + strGap, str1_sz.Width, str1_sz.Size.Height);
			canvas.DrawText(str1, r1, this.dqe, TextAlignment.Left, null, TextFileLoader.managerMap);

			Rect r2 = new Rect(textWidth1 - str2_sz.Width, r1.Bottom + strGap, str2_sz.Width, str2_sz.Size.Height);
			canvas.DrawText(str2, r2, this.dqe, TextAlignment.Left, null, TextFileLoader.managerMap);

			// Rows are spaced by the first label's height plus the gap.
			Rect r3 = new Rect(textWidth1 - str3_sz.Width, r2.Y + str1_sz.Size.Height + strGap, str3_sz.Width, str3_sz.Size.Height);
			canvas.DrawText(str3, r3, this.dqe, TextAlignment.Left, null, TextFileLoader.managerMap);

			// Values start one gap to the right of the label column and share the Y of their
			// labels.
			double textWidth2 = textWidth1 + strGap;

			Rect r4 = new Rect(textWidth2, r1.Y, targetName_sz.Width, targetName_sz.Size.Height);
			canvas.DrawText(targetName, r4, this.dqf, TextAlignment.Left, null, TextFileLoader.managerMap);

			Rect r5 = new Rect(textWidth2, r2.Y, targetIP_sz.Width, targetIP_sz.Size.Height);
			canvas.DrawText(targetIP, r5, this.dqf, TextAlignment.Left, null, TextFileLoader.managerMap);

			Rect r6 = new Rect(textWidth2, r3.Y, str4_sz.Width, str4_sz.Size.Height);
			canvas.DrawText(sampleTiming, r6, this.dqe, TextAlignment.Left, null, TextFileLoader.managerMap);

			// Both thresholds use the same format string, so the two legend labels differ only in
			// the value.
			string str5 = string.Format(BuilderResolver.IncreaseConfig(118526), this.displaySettings.LatencyLevelWarn);
			var str5_sz = canvas.MeasureText(str5, this.dqe);

			string str6 = string.Format(BuilderResolver.IncreaseConfig(118526), this.displaySettings.LatencyLevelCritical);
			var str6_sz = canvas.MeasureText(str6, this.dqe);

			// With 70 as the spacing, singleSpacing is 14. The warning label starts 28 in from the
			// legend's left edge, and the critical label starts 14 after the end of the warning
			// label.
			var labelSpacing = 70.0;
			var singleSpacing = labelSpacing / 5;

			// The legend width is both labels plus 70; below, it is split into three equal boxes.
			var thresholdWidth = str5_sz.Width + str6_sz.Width + labelSpacing;

			var thresholdBoxHeigth = 8.0;
			var thresholdItemHeight = thresholdBoxHeigth + str5_sz.Size.Height + strGap;

			// Despite its name, this is the legend's left X: the header width minus the legend
			// width minus one gap.
			var thresholdBoxWidth = size.Width - thresholdWidth - strGap;
			// Centres the label-plus-box block in the 60-unit header.
			var thresholdBoxY = CopyResource() / 2 - thresholdItemHeight / 2;

			var o1 = new Point(thresholdBoxWidth + (singleSpacing * 2), thresholdBoxY + str5_sz.Size.Height);
			canvas.DrawText(str5, o1, this.dqe, new SolidBrush(Colors.Black));

			var o2 = new Point(o1.X + str5_sz.Width + singleSpacing, thresholdBoxY + str5_sz.Size.Height);
			canvas.DrawText(str6, o2, this.dqe, new SolidBrush(Colors.Black));

			// The boxes sit at the bottom of the legend block, 8 units high.
			var y = thresholdBoxY + thresholdItemHeight - thresholdBoxHeigth;
			var boxWidth = thresholdWidth / 3;

			// The three box colours, from left to right, are the same ones the detail table uses
			// for hop badges below warning, below critical, and at or above critical.
			var r7 = new Rect(thresholdBoxWidth, y, boxWidth, thresholdBoxHeigth);
			canvas.FillRectangle(r7, OptionsResolver.IncreaseConfig(Bookmark.GraphEndLabelLightColor));

			var r8 = new Rect(thresholdBoxWidth + boxWidth, y, boxWidth, thresholdBoxHeigth);
			canvas.FillRectangle(r8, OptionsResolver.IncreaseConfig(Bookmark.TaskStatusBarBackgroundColor));

			var r9 = new Rect(thresholdBoxWidth + (boxWidth * 2), y, boxWidth, thresholdBoxHeigth);
			canvas.FillRectangle(r9, OptionsResolver.IncreaseConfig(Bookmark.StatusBarBackgroundColorPreview));
		}

		/// <summary>
		/// Calculates the height used for footer.
		/// </summary>
		/// <returns>The height used by footer.</returns>
		protected double CheckPlugin()
		{
			// The footer height is fixed at 22.
			return 22;
		}

		/// <summary>
		/// Render footer.
		/// </summary>
		protected void PublishReference(ICanvas canvas, Size size)
		{
			// The half-unit Y centres a 1-wide line on a pixel row.
			CanvasEx.DrawLine(canvas, 0, 0.5, size.Width, 0.5, Colors.LightGray, 1);

			var edition = string.Empty;

			// When licenseManager is null, or the mode is not one of the three listed, the edition
			// text stays empty.
			switch (this.licenseManager?.EffectiveMode ?? Seldevel.Licensing.LicenseStatusMode.Unknown)
			{
				case Seldevel.Licensing.LicenseStatusMode.Free:
					edition = LocalizationResources.Strings.EditionNameFree;
					break;
				case Seldevel.Licensing.LicenseStatusMode.Standard:
					edition = LocalizationResources.Strings.EditionNameStandard;
					break;
				case Seldevel.Licensing.LicenseStatusMode.Professional:
					edition = LocalizationResources.Strings.EditionNamePro;
					break;
			}

			string timestamp = string.Format(LocalizationResources.Strings.ScreenShotFooterText, QueueSet.About.ToString(), edition);

			var timestampSize = canvas.MeasureText(timestamp, this.dqe);

			// The text is centred horizontally and starts a third of the way down the free
			// vertical space; the rectangle's Y adds one text height, as the other DrawText
			// rectangles here do.
			double left = (size.Width - timestampSize.Width) / 2.0;
			double top = (size.Height - timestampSize.Size.Height) / 3.0;
			Rect timestampRect = new Rect(left, top + timestampSize.Size.Height, timestampSize.Width, timestampSize.Size.Height);

			canvas.DrawText(timestamp, timestampRect, this.dqe, TextAlignment.Left, null, new SolidBrush(Colors.Black));
		}

		/// <param name="size">size for the colored bit</param>
		protected void DeployCommand(
			AddinConverter hop,
			ICanvas canvas,
			Size fullSize,
			Size size,
			float length)
		{
			// Paints the latency threshold bands behind one strip's plot. The transform maps plot
			// point (x, y) to (left margin + width − x, managerMap + height − y), so y grows
			// upward from the plot's bottom. Its vertical offset is managerMap, which equals
			// captionHandle because both come from the same measurement. Example: length 200,
			// critical 150, warning 100, height 100. The critical-colour fill reaches 75 and the
			// warning-colour fill, painted over it, reaches 50. The plot's background colour stays
			// above 75.
			canvas.SaveState();

			// just blank out everything first
			CanvasEx.FillRectangle(canvas, 0, 0, fullSize.Width, fullSize.Height, OptionsResolver.IncreaseConfig(Bookmark.SpacingHeader));

			CanvasEx.Translate(canvas, this.dqd.categoryInstance, this.dqd.managerMap);
			CanvasEx.Scale(canvas, -1, -1);
			CanvasEx.Translate(canvas, -size.Width, -size.Height);

			// background
			CanvasEx.FillRectangle(canvas, 0, 0, size.Width, size.Height, OptionsResolver.IncreaseConfig(Bookmark.DarkLineColor));

			// red are (>critical)
			CanvasEx.FillRectangle(canvas, 0, 0, size.Width, Math.Min(size.Height, (this.displaySettings.LatencyLevelCritical / length) * size.Height), OptionsResolver.IncreaseConfig(Bookmark.TaskOutputColor));

			// yellow are (<critical, >warning)
			CanvasEx.FillRectangle(canvas, 0, 0, size.Width, Math.Min(size.Height, (this.displaySettings.LatencyLevelWarn / length) * size.Height), OptionsResolver.IncreaseConfig(Bookmark.TaskStatusBarBackgroundColor));

			canvas.RestoreState();
		}

		/// <param name="size">size for the colored bit</param>
		protected void CloseTextFile(
			AddinConverter hop,
			ICanvas canvas,
			Size fullSize,
			Size size,
			double curveWidth,
			double leftEdge)
		{
			// Draws dashed horizontal grid lines at each latency step of the scale, with a value
			// label under each line. A zero ViewPeriod on the hop is replaced in place with 10
			// minutes before it is used as a divisor.
			canvas.SaveState();

			CanvasEx.Translate(canvas, this.dqd.categoryInstance, this.dqd.captionHandle);

			// left edge should be modulo'd to be on the last day of the display
			if (hop.ViewPeriod.Ticks == 0)
			{
				hop.ViewPeriod = TimeSpan.FromMinutes(10);
			}

			// Ticks of view time represented by one unit of plot width.
			var timeOffsetPerPoint = (long)(hop.ViewPeriod.Ticks / size.Width);

			// Dash phase: the floored count of points between the view's right time and
			// OldestPossibleTime, as combined by the helper calls, minus leftEdge. It is reduced
			// modulo 7 and subtracted from 7, then passed as the dash offset, so the dash pattern
			// shifts with the view's time position.
			var leftEdgeDowMod = -1.0
				* leftEdge
				+ Math.Floor((double)(
				RegistryService.IncreaseConfig(
					ConnectionConverter.IncreaseConfig(hop.ViewRightTime, timeOffsetPerPoint),
					hop.OldestPossibleTime)
				.Ticks
				/ timeOffsetPerPoint));

			leftEdgeDowMod %= 7.0;
			leftEdgeDowMod = 7.0 - leftEdgeDowMod;

			var path = new List<PathOp>();

			// Label k reads (k + 1) × LatencyIncrement; with an increment of 50, the lines are
			// labelled 50, 100, 150 and so on.
			AddinConverter.GroupCollection groupsCollection = hop.GetLatencyScale(this.displaySettings, size.Height);
			double lastHeight = double.NaN;
			var optLabelFont = new SolidBrush(Color.FromHSB(0, 0, 0.03f, 0.17f));

			for (int headerIndex = 0; headerIndex < groupsCollection.LatencyHeights.Count; ++headerIndex)
			{
				// horizontal line
				float height = groupsCollection.LatencyHeights[headerIndex];
				this.RebuildControl(path, new Point(0, height), new Point(size.Width, height), 7, leftEdgeDowMod);

				// write in latency
				var latencyText = (((headerIndex + 1) * groupsCollection.LatencyIncrement)).ToString(BuilderResolver.IncreaseConfig(3798));
				// The label goes 2 units below its line; the rectangle's Y then adds the text
				// height.
				lastHeight = groupsCollection.LatencyHeights[headerIndex] + 2;

				var tm = canvas.MeasureText(latencyText, this.dqe);

				canvas.DrawText(
					latencyText,
					new Rect(5, lastHeight + tm.Size.Height, tm.Width, tm.Size.Height),
					this.dqe,
					TextAlignment.Left,
					null,
					optLabelFont);
			}

			// All dashes are stroked in one DrawPath call after the loop.
			canvas.DrawPath(path, new Pen(OptionsResolver.IncreaseConfig(Bookmark.ExploitRankingColor), curveWidth), TextFileLoader.managerMap);
			canvas.RestoreState();
		}

		/// <param name="size">size for the colored bit</param>
		protected void BatchBuildMenuItem(
			AddinConverter hop,
			ICanvas canvas,
			Size fullSize,
			Size size,
			double curveWidth,
			double leftEdge,
			DeploymentContext[] pingResults,
			float length)
		{
			// Plots each sample of one strip as vertical marks at x = BucketNumber. The transform
			// maps (x, y) to (left margin + leftEdge + 1 + x, captionHandle + height − y), so y =
			// 0 is the plot's bottom.
			canvas.SaveState();

			// place the graph bit not on the 'graph gap' so we have space
			// for text labels
			CanvasEx.Translate(canvas, this.dqd.categoryInstance, this.dqd.captionHandle);

			// y is flipped then translate to bottom of the graph
			CanvasEx.Scale(canvas, 1, -1);
			CanvasEx.Translate(canvas, leftEdge + 1, -size.Height);

			var centerLinePath = new List<PathOp>();
			var avgPath = new List<PathOp>();
			var lineMissedPath = new List<PathOp>();

			for (int count = 0; count < pingResults.Length; ++count)
			{
				DeploymentContext sample = pingResults[count];

				// check for null sample
				if (sample == null
                    || !sample.Modified
					|| sample.AverageLatency == GroupLoader.captionHandle)
				{
					continue;
				}

				int xPos = sample.BucketNumber;
				double xStart = xPos / 1.0;

				// A non-participating sample gets a full-height line in the centre-line path.
				if (sample.HasNotParticipating)
				{
					centerLinePath.Add(new MoveTo(xStart, 0));
					centerLinePath.Add(new LineTo(xStart, size.Height));
				}

				float avg = sample.AverageLatency;
				if (avg >= 0)
				{
					float latencyAvg = sample.AverageLatency;
					// Example: length 200, plot height 102, average 100 gives round(100 / 200 ×
					// 100) = 50, a mark from 50 to 52. A connector value of 60 moves the start to
					// 30, so the mark spans 30 to 52, joining it to the neighbouring level. A mark
					// whose end passes the plot height is dropped.
					var averageLatencyStart =
						Math.Round((latencyAvg / length) * (size.Height - 2));

					double averageLatencyEnd = averageLatencyStart + 2;

					float averageLatencyConnector = sample.AverageLatencyConnector;
					if (!float.IsNaN(averageLatencyConnector))
					{
						averageLatencyStart = Math.Round((averageLatencyConnector / length) * (size.Height - 2));
					}

					if (averageLatencyEnd <= size.Height)
					{
						avgPath.Add(new MoveTo(xStart, averageLatencyStart));
						avgPath.Add(new LineTo(xStart, averageLatencyEnd));
					}
				}

				// draw the missed ping graph line
				if (sample.HasLoss)
				{
					// The loss line rises from the bottom in proportion to PacketLossPercent over
					// LostPacketPc, capped at the plot height. Example: LostPacketPc 20, loss 10,
					// height 100 gives 50. With loss graphing off, or LostPacketPc not above zero,
					// the line has zero height.
					double heightPc = 0;
					if (this.displaySettings.GraphPacketLoss && this.displaySettings.LostPacketPc > 0)
					{
						heightPc = Math.Min(
							((sample.PacketLossPercent / (double)this.displaySettings.LostPacketPc) * size.Height),
							size.Height);
					}

					lineMissedPath.Add(new MoveTo(xStart, 0));
					lineMissedPath.Add(new LineTo(xStart, heightPc));
				}
			}

			// Stroke order puts the centre lines at the bottom, then loss lines, then average
			// marks on top.
			canvas.DrawPath(centerLinePath, new Pen(OptionsResolver.IncreaseConfig(Bookmark.Black25), curveWidth), TextFileLoader.managerMap);

			canvas.DrawPath(lineMissedPath, new Pen(OptionsResolver.IncreaseConfig(Bookmark.PacketLossColor), curveWidth), TextFileLoader.managerMap);
			canvas.DrawPath(avgPath, new Pen(OptionsResolver.IncreaseConfig(Bookmark.ColoredSleepColor), curveWidth), TextFileLoader.managerMap);

			canvas.RestoreState();
		}

		#region FUNKY CANVAS DRAWING
		/// <summary>
		/// Draws a small translucent red triangle in the bottom margin for each visible comment of
		/// the hop. Its apex is on the axis at the comment's plot position, and its 12-wide base is
		/// 12 units below.
		/// </summary>
		private void ExtractDatabase(AddinConverter hop, ICanvas canvas, Size size)
		{
			canvas.SaveState();

			CanvasEx.Translate(canvas, this.dqd.categoryInstance, size.Height - this.dqd.managerMap);

			var annotations = hop.GetVisibleComments(false);

			foreach (IComment ann in annotations)
			{
				var xt = hop.GetPlotPosition(ann.Date);

				var path = new List<PathOp>();
				path.Add(new MoveTo(xt, 0));

				path.Add(new LineTo(xt - 6, 12));
				path.Add(new LineTo(xt + 6, 12));

				canvas.DrawPath(path, null, new SolidBrush(new Color(1, 0, 0, 0.6f)));
			}

			canvas.RestoreState();
		}

		protected void LoadToolbox(AddinConverter hop, ICanvas canvas, Size fullSize, Size size)
		{
			// ContextOptions binds this canvas and dqe so TickMarks can measure label widths
			// through a one-argument callback.
			ContextOptions ctx = new ContextOptions();
			ctx.canvas = canvas;
			ctx.owner = this;

			ctx.canvas.SaveState();

			CanvasEx.Translate(ctx.canvas, this.dqd.categoryInstance, fullSize.Height - this.dqd.managerMap);

			var tlabels = hop.TickMarks.IncreaseConfig(ctx.IncreaseConfig, (int)size.Width);

			// The state saved above must be restored on this early exit as well, or the
			// translation would leak into the next drawing step.
			if (tlabels.Length == 0)
			{
				ctx.canvas.RestoreState();
				return;
			}

			var path = new List<PathOp>();
			// The height of the first label sets the vertical spacing used for every label.
			var textSpacing = canvas.MeasureText(tlabels[0].Label, this.dqe).Size.Height;

			// Labels are placed a third of the way into the bottom margin space that remains after
			// one text height.
			double lblHeight = (this.dqd.managerMap - textSpacing) / 3;

			var tlblBrush = new SolidBrush(OptionsResolver.IncreaseConfig(Bookmark.QuickToolbarArrowColor));

			foreach (var tlbl in tlabels)
			{
				// Each tick is 5 units long, going down from the axis at X + MarkOffset; its label
				// is drawn at X with the width TickMarks reports.
				path.Add(new MoveTo(tlbl.X + tlbl.MarkOffset, 0));
				path.Add(new LineTo(tlbl.X + tlbl.MarkOffset, 5));

				var r = new Rect(tlbl.X, textSpacing + lblHeight, tlbl.Width, textSpacing);
				canvas.DrawText(tlbl.Label, r, this.dqe, TextAlignment.Left, null, tlblBrush);
			}

			ctx.canvas.DrawPath(path, new Pen(OptionsResolver.IncreaseConfig(Bookmark.GridLineColor), 1), TextFileLoader.managerMap);
			ctx.canvas.RestoreState();
		}

		/// <summary>
		/// Fills the left and right margins with the header colour, covering anything earlier steps
		/// drew into them, then draws the strip's top line and axes. FormatStub calls this after
		/// the plots but before DisposeToolbox, so the margin labels are not covered.
		/// </summary>
		protected void ExtractBitmap(AddinConverter hop, ICanvas canvas, Size size)
		{
			canvas.SaveState();

			CanvasEx.FillRectangle(canvas, 0, 0, this.dqd.categoryInstance, size.Height, OptionsResolver.IncreaseConfig(Bookmark.SpacingHeader));
			CanvasEx.FillRectangle(canvas, size.Width - this.dqd.timerPosition, 0, this.dqd.timerPosition, size.Height, OptionsResolver.IncreaseConfig(Bookmark.SpacingHeader));

			CanvasEx.DrawLine(canvas, 0.5, 0.5, size.Width, 0.5, Colors.LightGray, 1);

			// translate so that line is at (0, 0)
			CanvasEx.Translate(canvas, 0.5, 0.5);

			var path = new List<PathOp>();

			// v axis
			path.Add(new MoveTo(this.dqd.categoryInstance, this.dqd.captionHandle));
			// The vertical axis runs from the top margin to halfway into the bottom margin. The
			// horizontal axis starts halfway into the left margin, runs to the right margin, and
			// then drops halfway into the bottom margin.
			path.Add(new LineTo(this.dqd.categoryInstance, size.Height - this.dqd.managerMap * 0.5));

			// h axis
			path.Add(new MoveTo(this.dqd.categoryInstance * 0.5, size.Height - this.dqd.managerMap));
			path.Add(new LineTo(size.Width - this.dqd.timerPosition, size.Height - this.dqd.managerMap));

			// line back down to other border
			path.Add(new LineTo(size.Width - this.dqd.timerPosition, size.Height - this.dqd.managerMap * 0.5));

			canvas.DrawPath(path, new Pen(OptionsResolver.IncreaseConfig(Bookmark.SeparatorColor), 1), TextFileLoader.managerMap);
			canvas.RestoreState();
		}

		/// <summary>
		/// Draws the strip's text: the host title at top left and the view period at top right, the
		/// maximum and zero latency values beside the left axis, and the loss scale beside the
		/// right axis. It also draws rotated axis labels on both sides. The outer SaveState pairs
		/// with the final RestoreState, and each rotated label has its own inner pair.
		/// </summary>
		protected void DisposeToolbox(AddinConverter hop, ICanvas canvas, Size size, float length)
		{
			canvas.SaveState();

			// The hop suffix is added only when HopNumber is above 0.
			var annotationSuffix = hop.HopNumber > 0 ? BuilderResolver.IncreaseConfig(3708) + LocalizationResources.Strings.TimeGraphHopLabel + BuilderResolver.IncreaseConfig(3708) + hop.HopNumber : string.Empty;

			var annotationText = ConfigSet.IncreaseConfig(hop.Host.FullDisplayName, annotationSuffix);
			var annotationTextSize = canvas.MeasureText(annotationText, this.dqe);

			var annotationRect = new Rect(2, this.dqd.captionHandle - 2, annotationTextSize.Width, annotationTextSize.Size.Height);
			// Rounding the position keeps the title on whole units; the time-span label below is
			// rounded the same way.
			this.ExtractDatabase(ref annotationRect);
			canvas.DrawText(annotationText, annotationRect, this.dqe, TextAlignment.Left, null, new SolidBrush(OptionsResolver.IncreaseConfig(Bookmark.BaseColor)));

			var timeSpanValue = ConfigSet.IncreaseConfig(LocalizationResources.Strings.TimeGraphGraphTimeLabel, Seldevel.Utils.TimeSpanParser.ToDisplayString(hop.ViewPeriod));
			var timeSpanValueTextSize = canvas.MeasureText(timeSpanValue, this.dqe);

			var timeSpanValueRect = new Rect(size.Width - timeSpanValueTextSize.Width - 2, this.dqd.captionHandle - 2, timeSpanValueTextSize.Width, timeSpanValueTextSize.Size.Height);
			this.ExtractDatabase(ref timeSpanValueRect);
			canvas.DrawText(timeSpanValue, timeSpanValueRect, this.dqe, TextAlignment.Left, null, new SolidBrush(OptionsResolver.IncreaseConfig(Bookmark.BaseColor)));

			// max latency
			string maxLatencyStr = Math.Ceiling(length).ToString();
			var black = new SolidBrush(OptionsResolver.IncreaseConfig(Bookmark.BaseColor));

			var maxLatencyTextSize = canvas.MeasureText(maxLatencyStr, this.dqe);
			var r1 = new Point(
				Math.Round(this.dqd.categoryInstance - maxLatencyTextSize.Width - 2),
				Math.Round(this.dqd.captionHandle + maxLatencyTextSize.Size.Height + 2));

			CanvasEx.DrawText(canvas, maxLatencyStr, r1, this.dqe, black);

			// zero latency
			string zero = BuilderResolver.IncreaseConfig(4225);
			var zeroSz = canvas.MeasureText(zero, this.dqe);
			var r2 = new Point(
				Math.Round(this.dqd.categoryInstance - zeroSz.Width - 2),
				Math.Round(size.Height - this.dqd.managerMap - 2));

			CanvasEx.DrawText(canvas, zero, r2, this.dqe, black);

			// packet loss based on most missed packets
			string missedCount = string.Empty;
			// When loss graphing is off, an empty string is measured and drawn, so nothing
			// appears.
			if (this.displaySettings.GraphPacketLoss)
			{
				missedCount = this.displaySettings.LostPacketPc.ToString();
			}

			var missedCountSz = canvas.MeasureText(missedCount, this.dqe);
			var r3 = new Point(
				Math.Round(size.Width - this.dqd.timerPosition + 2),
				Math.Round(this.dqd.captionHandle + missedCountSz.Size.Height + 2));

			CanvasEx.DrawText(canvas, missedCount, r3, this.dqe, new SolidBrush(OptionsResolver.IncreaseConfig(Bookmark.ErrorColor)));

			canvas.SaveState();

			var rot1Value = LocalizationResources.Strings.TimeGraphLatencyAxisLabel;

			var rot1Sz = canvas.MeasureText(rot1Value, this.dqe);

			// Room for the rotated left label is the distance between the maximum and zero labels,
			// less one text height and 2. If the full label doesn't fit, the short one is tried,
			// and if that also doesn't fit the label is left empty.
			var maxrot1Height = r2.Y - r1.Y - maxLatencyTextSize.Size.Height - 2;

			if (rot1Sz.Width > maxrot1Height)
			{
				rot1Value = LocalizationResources.Strings.TimeGraphLatencyAxisLabelShort;
				rot1Sz = canvas.MeasureText(rot1Value, this.dqe);

				if (rot1Sz.Width > maxrot1Height)
				{
					rot1Value = string.Empty;
				}
			}

			// After the −90° rotation the text runs upward from the origin. Starting half its
			// width below the centre of the free span centres it there.
			CanvasEx.Translate(canvas,
								Math.Round(this.dqd.categoryInstance - 2),
								Math.Round(r1.Y + (maxrot1Height + 2) / 2 + rot1Sz.Width / 2));

			CanvasEx.Rotate(canvas, -90);
			CanvasEx.DrawText(canvas, rot1Value, new Point(0, 0), this.dqe, new SolidBrush(OptionsResolver.IncreaseConfig(Bookmark.ConnectionColor)));

			canvas.RestoreState();

			if (this.displaySettings.GraphPacketLoss)
			{
				canvas.SaveState();

				var rot2Value = LocalizationResources.Strings.TimeGraphPacketLossLabel;
				var rot2Sz = canvas.MeasureText(rot2Value, this.dqe);

				// Room for the right label runs from the loss value down to the bottom margin,
				// less that value's text height, with the same full, short, then empty fallback.
				var maxrot2Height =
					size.Height
					- r3.Y
					- this.dqd.managerMap
					- missedCountSz.Size.Height;

				if (rot2Sz.Width > maxrot2Height)
				{
					rot2Value = LocalizationResources.Strings.TimeGraphPacketLossLabelShort;
					rot2Sz = canvas.MeasureText(rot2Value, this.dqe);

					if (rot2Sz.Width > maxrot2Height)
					{
						rot2Value = string.Empty;
					}
				}

				CanvasEx.Translate(canvas,
									Math.Round(size.Width - this.dqd.timerPosition + 2),
									Math.Round(r1.Y + (maxrot1Height + 2) / 2 - rot1Sz.Width / 2));

				// Rotating by 90° makes this label read downward beside the right axis.
				CanvasEx.Rotate(canvas, 90);
				CanvasEx.DrawText(canvas, rot2Value, new Point(0, 0), this.dqe, new SolidBrush(OptionsResolver.IncreaseConfig(Bookmark.CAGRColor)));

				canvas.RestoreState();
			}

			canvas.RestoreState();
		}

		/// <summary>
		/// Only in Fixed range mode, shades the focus window of the strip. It fills tinted bands in
		/// the top and bottom margins and draws dashed boundary lines down the plot. X positions
		/// count back from the right edge by the window's share of the view period. Example: width
		/// 600, a 10-minute view, and a focus start 5 minutes before the view's right time give
		/// startPos 0.5 and startX 300.
		/// </summary>
		protected void ProcessTextFile(AddinConverter hop, ICanvas canvas, Size size)
		{
			if (hop.GraphTemporals.Mode != AddinFactory.RangeMode.Fixed)
			{
				return;
			}

			var startPos = (double)(RegistryService.IncreaseConfig(hop.ViewRightTime, hop.GraphTemporals.FocusStart)).Ticks / (double)hop.ViewPeriod.Ticks;
			var startX = Math.Round(size.Width - (size.Width * startPos));

			var endPos = (double)(RegistryService.IncreaseConfig(hop.ViewRightTime, hop.GraphTemporals.FocusEnd)).Ticks / (double)hop.ViewPeriod.Ticks;
			var endX = Math.Round(size.Width - (size.Width * endPos));

			var r = new Rect(startX, 0, endX - startX, size.Height);

			canvas.DrawRectangle(
				startX - 1, 0,
				r.Width + 1, this.dqd.captionHandle,
				null,
				new SolidBrush(OptionsResolver.IncreaseConfig(ReferenceStack.FromHex(BuilderResolver.IncreaseConfig(4212), 0.22f))));

			canvas.DrawRectangle(
				startX - 1, size.Height - this.dqd.managerMap,
				r.Width + 1, this.dqd.captionHandle,
				null,
				new SolidBrush(OptionsResolver.IncreaseConfig(ReferenceStack.FromHex(BuilderResolver.IncreaseConfig(4212), 0.22f))));

			// lines to the left and right of the boundaries
			var lines = new List<PathOp>();
			// Boundary lines are dashed with dash 5 and sit half a unit inside the window so the
			// 2-wide stroke is centred there.
			this.RebuildControl(
				lines,
				new Point(startX + 0.5, this.dqd.captionHandle),
				new Point(startX + 0.5, size.Height - this.dqd.managerMap),
				5, 0);

			this.RebuildControl(
				lines,
				new Point(endX - 0.5, this.dqd.captionHandle),
				new Point(endX - 0.5, size.Height - this.dqd.managerMap),
				5, 0);

			canvas.DrawPath(lines, new Pen(OptionsResolver.IncreaseConfig(ReferenceStack.FromHex(BuilderResolver.IncreaseConfig(4212), 0.3f)), 2), TextFileLoader.managerMap);
		}

		/// <summary>
		/// Recomputes the strip margins in dqd from the current canvas and dqe. Top and bottom are
		/// 1.25 times the height of the same sample string, rounded up, so they are always equal.
		/// Left and right are widths of other sample strings plus 6 and plus 2, rounded up.
		/// </summary>
		public void ExtractDatabase(ICanvas canvas)
		{
			this.dqd.captionHandle = Math.Ceiling(canvas.MeasureText(BuilderResolver.IncreaseConfig(118537), this.dqe).Size.Height * 1.25);
			this.dqd.categoryInstance = Math.Ceiling(canvas.MeasureText(BuilderResolver.IncreaseConfig(118546), this.dqe).Width + 6);
			this.dqd.managerMap = Math.Ceiling(canvas.MeasureText(BuilderResolver.IncreaseConfig(118537), this.dqe).Size.Height * 1.25);
			this.dqd.timerPosition = Math.Ceiling(canvas.MeasureText(BuilderResolver.IncreaseConfig(4237), this.dqe).Width + 2);
		}

		/// <param name="size">size for the colored bit</param>
		public void FormatStub(
			AddinConverter hop,
			ICanvas canvas,
			Size size)
		{
			// Margins must be recomputed first, because drawSize and every helper below read dqd.
			this.ExtractDatabase(canvas);

			// The plot area is the strip minus its margins, at least 1 in each direction. Example:
			// a strip of 800 × 150 with left 40, right 30 and top and bottom 20 gives 730 × 110.
			var drawSize = new Size(Math.Max(1, size.Width - this.dqd.categoryInstance - this.dqd.timerPosition), Math.Max(1, size.Height - this.dqd.captionHandle - this.dqd.managerMap));

			// set column count for new width
			var currentWidth = hop.PlotPointCount;
			// The hop's PlotPointCount is set to the plot width in units while drawing and put
			// back at the end, so the hop's own value is unchanged afterwards.
			hop.PlotPointCount = (int)Math.Round(drawSize.Width);

			double curveWidth = 1;
			// The floored count of TicksPerPoint steps between the view's right time and that time
			// moved by one step; it is passed to the grid and the sample plot as leftEdge.
			var curveLength =
				RegistryService.IncreaseConfig(ConnectionConverter.IncreaseConfig(hop.ViewRightTime, hop.TicksPerPoint), hop.ViewRightTime).Ticks
				/ (double)hop.TicksPerPoint / 1.0;

			curveLength *= 1;
			curveLength = Math.Floor(curveLength);
			curveLength /= 1;

			var pingResults = hop.BuildPlotPoints();
			// This maximum is the vertical scale for the threshold bands, the sample marks and the
			// top-left axis value.
			var scaleSize = hop.GetEffectiveMaxLatency();

			// force generation of next block
			hop.LoadData(true);

			// Later steps paint over earlier ones: bands, grid, samples, focus window, comment
			// markers, tick marks, margin blanking with axes, and finally the labels.
			this.DeployCommand(hop, canvas, size, drawSize, scaleSize);
			this.CloseTextFile(hop, canvas, size, drawSize, curveWidth, curveLength);
            this.BatchBuildMenuItem(hop, canvas, size, drawSize, curveWidth, curveLength, pingResults, scaleSize);
			this.ProcessTextFile(hop, canvas, size);

			this.ExtractDatabase(hop, canvas, size);

			this.LoadToolbox(hop, canvas, size, drawSize);
			this.ExtractBitmap(hop, canvas, size);
			this.DisposeToolbox(hop, canvas, size, scaleSize);

			hop.PlotPointCount = currentWidth;
		}
		#endregion
		/// <summary>
		/// Calculates the height of a single row.
		/// </summary>
		/// <returns>The height of a row.</returns>
		protected double DisablePlugin()
		{
			// The row height of 20 is shared by every detail-table row and by the table-height
			// calculation.
			return 20;
		}

		/// <summary>
		/// Header row of the detail table: a white fill, top and bottom borders half a unit inside,
		/// and a separator at the left edge of each column, inset 2 units at both ends. Separators
		/// sit at each column's start, so none is drawn after the last column.
		/// </summary>
		protected void ConnectBookmark(ICanvas canvas, Size size, IEnumerable<ConfigToken> columnDefinitions)
		{
			canvas.DrawRectangle(new Rect(size), null, new SolidBrush(Colors.White));

			// borders for the entire ping bit
			var lines = new List<PathOp>();
			lines.Add(new MoveTo(0, 0.5));
			lines.Add(new LineTo(size.Width, 0.5));
			lines.Add(new MoveTo(0, size.Height - 0.5));
			lines.Add(new LineTo(size.Width, size.Height - 0.5));

			// keep track of x
			double startX = 0;
			foreach (ConfigToken col in columnDefinitions)
			{
				lines.Add(new MoveTo(startX, 2));
				lines.Add(new LineTo(startX, size.Height - 2));

				startX += col.DisplayState.Width;
			}

			canvas.DrawPath(lines.ToArray(), new Pen(Colors.LightGray, 1), TextFileLoader.managerMap);
		}

		/// <summary>
		/// Rendering individual rows of the detail part of the graph.
		/// </summary>
		protected void ViewMenuItem(ICanvas canvas, Size size, int pos, int totalCount)
		{
			canvas.DrawRectangle(new Rect(size), null, new SolidBrush(Colors.White));

			// Only the last row gets a line, half a unit below its bottom edge.
			if (pos == totalCount - 1)
			{
				CanvasEx.DrawLine(canvas, 0, size.Height + 0.5, size.Width, size.Height + 0.5, Colors.LightGray, 1);
			}
		}

		/// <summary>
		/// Draws one cell's formatted text, aligned within the cell. For the column whose name
		/// matches the given string, the text loses one trailing character at a time until it plus
		/// normalWidth of padding fits the cell width, or until it is empty. Example: a 50-wide
		/// cell, normalWidth 12 and text measuring 45 gives 57 &gt; 50, so a character is dropped
		/// and the text is measured again.
		/// </summary>
		protected void ExitPane(
			ICanvas canvas,
			Size size,
			ActionInfo result,
			ConfigToken definition)
		{
			string text = definition.Definition.RebuildControl(result);

			var align = definition.Definition.Align;

			// Despite its name, normalWidth is the height of a sample string; it serves as both
			// padding and the vertical reference.
			var normalWidth = canvas.MeasureText(BuilderResolver.IncreaseConfig(118555), this.dqe).Size.Height;
			var textSize = new Size();

			while (true)
			{
				textSize = canvas.MeasureText(text, this.dqe).Size;

				if (RegistrySerializer.IncreaseConfig(definition.Definition.Name, BuilderResolver.IncreaseConfig(4264))
					&& (textSize.Width + normalWidth) > size.Width
					&& text.Length > 0)
				{
					text = text.Substring(0, text.Length - 1);
					continue;
				}

				break;
			}

			// The text sits one normalWidth down, plus a third of the remaining height.
			var y = normalWidth + ((size.Height - normalWidth) / 3);

			// One alignment value gives half a padding from the left, the other gives half a
			// padding from the right, and anything else centres the text.
			double textX =
				align ==
				DeviceToken.managerMap
				? normalWidth / 2
				: (align == DeviceToken.timerPosition
					? size.Width - textSize.Width - (normalWidth / 2)
					: (size.Width - textSize.Width) / 2);

			canvas.DrawText(text, new Rect(textX, y, size.Width, size.Height), this.dqe, TextAlignment.Left, null, new SolidBrush(Colors.Black));
		}

		/// <summary>
		/// Renders one column header: the column caption, placed as ExitPane places row text.
		/// </summary>
		protected void SortWindow(
			ICanvas canvas,
			Size size,
			ConfigToken definition,
			int hopCount)
		{
			var normalWidth = canvas.MeasureText(BuilderResolver.IncreaseConfig(118555), this.dqe).Size.Height;
			var textSize = canvas.MeasureText(definition.Definition.Caption, this.dqe).Size;
			// Captions are placed by the same rules as ExitPane's row text but are not shortened
			// to fit.
			var y = normalWidth + ((size.Height - normalWidth) / 3);
			double textX =
				definition.Definition.Align == DeviceToken.managerMap
				? normalWidth / 2
				: (definition.Definition.Align == DeviceToken.timerPosition
					? size.Width - textSize.Width - (normalWidth / 2)
					: (size.Width - textSize.Width) / 2);

			canvas.DrawText(definition.Definition.Caption, new Rect(textX, y, size.Width, size.Height), this.dqe, TextAlignment.Left, null, new SolidBrush(Colors.Black));
		}

		/// <summary>
		/// Renders the detail part of the graph image.
		/// </summary>
		/// <param name="canvas">The canvas to draw into.</param>
		/// <param name="size">The size of canvas.</param>
		protected void ReduceQueue(
			ICanvas canvas,
			Size size,
			ActionInfo result,
			IEnumerable<ConfigToken> columnDefinitions)
		{
			// Fill the background with white.
			CanvasEx.FillRectangle(canvas, new Rect(size), new SolidBrush(OptionsResolver.IncreaseConfig(Bookmark.DarkLineColor)));

			// Draws the extra row shown when the target is reached. A column matching the first
			// name gets the localized round-trip label, ending one normalWidth before its right
			// edge. Columns matching the second and third names get ExitPane text, in the display
			// width and in the definition's CopyResource width respectively. Other columns stay
			// empty, but every column still advances xPos.
			var normalWidth = canvas.MeasureText(BuilderResolver.IncreaseConfig(118555), this.dqe).Size.Height;
			var y = normalWidth + ((size.Height - normalWidth) / 3);

			double xPos = 0;
			foreach (ConfigToken definition in columnDefinitions)
			{
				if (definition.Definition.Name.Equals(BuilderResolver.IncreaseConfig(4264), StringComparison.OrdinalIgnoreCase))
				{
					string text = LocalizationResources.Strings.TraceGraphRoundTrip;
					TextMetrics textSize = canvas.MeasureText(text, this.dqe);

					var x = xPos + definition.DisplayState.Width - textSize.Width - normalWidth;
					var rect = new Rect(x, y, textSize.Width, normalWidth);

					canvas.DrawText(text, rect, this.dqe, TextAlignment.Left, null, new SolidBrush(Colors.Black));
				}
				else if (definition.Definition.Name.Equals(BuilderResolver.IncreaseConfig(4307), StringComparison.OrdinalIgnoreCase))
				{
					canvas.SaveState();

					// try/finally restores the canvas state even if ExitPane throws, so the
					// translation doesn't leak into later columns.
					try
					{
						CanvasEx.Translate(canvas, xPos, 0);
						this.ExitPane(
							canvas,
							new Size(definition.DisplayState.Width, size.Height),
							result,
							definition);
					}
					finally
					{
						canvas.RestoreState();
					}
				}
				else if (definition.Definition.Name.Equals(BuilderResolver.IncreaseConfig(4354), StringComparison.OrdinalIgnoreCase))
				{
					canvas.SaveState();

					try
					{
						CanvasEx.Translate(canvas, xPos, 0);
						this.ExitPane(
							canvas,
							new Size(definition.Definition.CopyResource, size.Height),
							result,
							definition);
					}
					finally
					{
						canvas.RestoreState();
					}
				}

				xPos +=
					definition.DisplayState.Width;
			}
		}

		/// <summary>
		/// Point at the given distance from (x1, y1) toward (x2, y2). Example: from (0, 0) toward
		/// (10, 0) at distance 3 gives (3, 0).
		/// </summary>
		private static void ExtractDatabase(double x1, double y1, double x2, double y2, double distance, out double xValue, out double yValue)
		{
			var angle = Math.Atan2(y2 - y1, x2 - x1);
			var xAmount = distance * Math.Cos(angle);
			var yAmount = distance * Math.Sin(angle);
			xValue = x1 + xAmount;
			yValue = y1 + yAmount;
		}

		/// <summary>
		/// Rendering the detail part of the graph as stem bars.
		/// </summary>
		protected void DisposeXmlFile(
			ICanvas canvas,
			Size size,
			List<ActionInfo> results,
			double rowHeight,
			double maxLatency,
			bool mainScreen)
		{
			// mainScreen receives HasNoPackets. When it is set, the graph column gets one flat
			// colour and no loss bars. Otherwise threshold bands run left to right. Example:
			// maxLatency 200, width 300, warning 100 and critical 150 give the warning colour from
			// 0 to 150, the critical colour from 150 to 225, and the background beyond.
			if (mainScreen)
			{
				// when drawing the main screen just draw entire thing one colour
				CanvasEx.FillRectangle(canvas, new Rect(size), new SolidBrush(OptionsResolver.IncreaseConfig(Bookmark.Black25)));
			}
			else
			{
				// Fill the background with white.
				CanvasEx.FillRectangle(canvas, new Rect(size), new SolidBrush(OptionsResolver.IncreaseConfig(Bookmark.DarkLineColor)));

				// red are (>critical)
				CanvasEx.FillRectangle(canvas, new Rect(0, 0, Math.Min((this.displaySettings.LatencyLevelCritical / maxLatency) * size.Width, size.Width), size.Height), new SolidBrush(OptionsResolver.IncreaseConfig(Bookmark.TaskOutputColor)));

				// yellow are (<critical, >warning)
				CanvasEx.FillRectangle(canvas, new Rect(0, 0, Math.Min((this.displaySettings.LatencyLevelWarn / maxLatency) * size.Width, size.Width), size.Height), new SolidBrush(OptionsResolver.IncreaseConfig(Bookmark.TaskStatusBarBackgroundColor)));
			}

			// With rowHeight 20: radius 4, diameter 8, smallDiameter 6.4 and lastY round(3.2) = 3,
			// the half-height of the min/max ticks.
			double half = rowHeight / 2;

			float sampleSize = 0.4f;
			double radius = (rowHeight * sampleSize) / 2;
			double diameter = radius * 2;
			double smallDiameter = diameter * 0.8f;
			double lastY = Math.Round(smallDiameter / 2);

			// The scale spans width minus one diameter, and the shift by the radius below keeps
			// circles at 0 or at full scale inside the column.
			double actualWidth = size.Width - diameter;

			// Determine the ping lines.
			var minmaxPath = new List<PathOp>();
			var avgPoints = new List<Point>();
			var lineLatestPath = new List<PathOp>();

			canvas.SaveState();
			CanvasEx.Translate(canvas, Math.Round(radius), 0);

			for (int row = 0; row < results.Count; ++row)
			{
				ActionInfo r = results[row];

				// Row centre, placed on a half unit: row 2 with rowHeight 20 gives round(50) − 0.5
				// = 49.5.
				double y = Math.Round((rowHeight * row + half)) - 0.5;

				// draw packet loss bar graph
				if (!mainScreen && r.HasPacketLoss)
				{
					// The bar's length is PacketLossPercent over LostPacketPc as a share of the
					// width, capped at the width. It starts at −round(radius) to cancel the shift,
					// so it begins at the column's left edge.
					double heightPc = this.displaySettings.GraphPacketLoss && this.displaySettings.LostPacketPc > 0 ? ((double)r.PacketLossPercent / this.displaySettings.LostPacketPc) : 0;
					var width = Math.Min(heightPc * size.Width, size.Width);
					var r1 = new Rect(-Math.Round(radius), rowHeight * row, width, rowHeight);

					// shrinking in it a bit
					r1.Inflate(0, -2.5);

					CanvasEx.FillRectangle(canvas, r1, OptionsResolver.IncreaseConfig(Bookmark.PacketLossColor));

					// add border
					r1.Inflate(-1, -1);

					var finalRect = new Rect(r1.X, r1.Y, Math.Max(0.1, r1.Width), Math.Max(0.1, r1.Height));
					CanvasEx.StrokeRectangle(canvas, finalRect, OptionsResolver.IncreaseConfig(Bookmark.ExternalColor), 1);
				}

				// draw vertical lines matching the min/max range
				if (this.displaySettings.DrawLineToShowMinMaxRange && !float.IsNaN(r.Minimum) && !float.IsNaN(r.Maximum) && (r.Minimum != 0 || r.Maximum != 0))
				{
					// the lines for the min/max
					double minStrX = Math.Round(actualWidth * (r.Minimum / maxLatency));
					minmaxPath.Add(new MoveTo(minStrX, y - lastY));
					minmaxPath.Add(new LineTo(minStrX, y + lastY));

					double maxStrX = Math.Round(actualWidth * (r.Maximum / maxLatency));
					minmaxPath.Add(new MoveTo(maxStrX, y - lastY));
					minmaxPath.Add(new LineTo(maxStrX, y + lastY));

					// the horizontal line joining the edge points
					minmaxPath.Add(new MoveTo(minStrX, y));
					minmaxPath.Add(new LineTo(maxStrX, y));
				}

				// draw average circle
				if (!float.IsNaN(r.Average))
				{
					// Only rows with a numeric average get a circle and join the connecting line,
					// so rows with a NaN average are bridged over.
					var avg = new Point(actualWidth * (r.Average / maxLatency), y);
					avgPoints.Add(avg);
					CanvasEx.DrawEllipse(canvas, avg.X - radius, avg.Y - radius, diameter, diameter, new Pen(OptionsResolver.IncreaseConfig(Bookmark.ColoredSleepColor), 1), TextFileLoader.managerMap);
				}

				// draw last latency
				if (!float.IsNaN(r.LastLatency))
				{
					// The latest latency is drawn as an X, one diameter across, centred on its
					// value.
					var lst = actualWidth * (r.LastLatency / maxLatency) - radius;
					var lsy = y - radius;
					var lex = lst + diameter;
					var ley = lsy + diameter;
					lineLatestPath.Add(new MoveTo(lst, lsy));
					lineLatestPath.Add(new LineTo(lex, ley));
					lineLatestPath.Add(new MoveTo(lex, lsy));
					lineLatestPath.Add(new LineTo(lst, ley));
				}
			}

			// Range and latest-value paths are stroked after the loop, over the circles.
			canvas.DrawPath(minmaxPath, new Pen(OptionsResolver.IncreaseConfig(Bookmark.BookMarkColor), 1), TextFileLoader.managerMap);
			canvas.DrawPath(lineLatestPath, new Pen(OptionsResolver.IncreaseConfig(Bookmark.CertificateColor), 1), TextFileLoader.managerMap);

			// draw the line joining up all of the average points
			if (avgPoints.Count > 1)
			{
				var avgPath = new List<PathOp>();
				for (int point = 0; point < avgPoints.Count - 1; ++point)
				{
					Point p1 = avgPoints[point];
					Point p2 = avgPoints[point + 1];

					double sx = 0;
					double sy = 0;
					// Each connecting segment starts one radius from p1 toward p2 and ends one
					// radius from p2 toward p1, so it stops at the circle outlines.
					ExtractDatabase(p1.X, p1.Y, p2.X, p2.Y, radius, out sx, out sy);

					// give a slight gap for connecting the two points so it doesn't go inside
					avgPath.Add(new MoveTo(sx, sy));
					ExtractDatabase(p2.X, p2.Y, p1.X, p1.Y, radius, out sx, out sy);
					avgPath.Add(new LineTo(sx, sy));
				}

				canvas.DrawPath(avgPath, new Pen(OptionsResolver.IncreaseConfig(Bookmark.ColoredSleepColor), 1), TextFileLoader.managerMap);
			}

			canvas.RestoreState();
		}

		/// <summary>
		/// Renders the detail part of the graph image.
		/// </summary>
		/// <param name="canvas">The canvas to draw into.</param>
		/// <param name="size">The size of canvas.</param>
		public void ExtractDatabase(ICanvas canvas, Size size, TextFileType perspectives, MethodStream displayStates)
		{
			// Determine the ping results.
			var results = this.diagnosticsProvider.GetHops();

			// Determine row height.
			var rowHeight = this.DisablePlugin();

			// create what will be our final display columns to work from
			var columnDefinitions = new List<ConfigToken>();
			// With display states, only non-hidden entries with Index ≥ 0 are used, in Index
			// order. Each is paired with the first definition whose name the helper matches, or
			// null if none matches.
			if (displayStates != null)
			{
				foreach (ColumnDisplayState display in displayStates
					.Where(d => d.Hidden == false
							&& d.Index >= 0)
					.OrderBy(d => d.Index))
				{
					var c2 = display;
					columnDefinitions.Add(
						new ConfigToken
						{
							Definition = perspectives.FirstOrDefault(c => RegistrySerializer.IncreaseConfig(c.Name, c2.ColDefName)),
							DisplayState = display,
						});
				}
			}
			else
			{
				// Without display states, visible definitions are used in their given order at
				// their CopyResource widths, in new display-state objects.
				List<DomainTable> ccl = perspectives.Where(c => c.Visible).ToList();
				for (int ordInd = 0; ordInd < ccl.Count; ++ordInd)
				{
					DomainTable loadedDef = ccl[ordInd];

					columnDefinitions.Add(new ConfigToken
					{
						Definition = loadedDef,
						DisplayState = new Seldevel.ViewModel.ColumnDisplayState
						{
							ColDefName = loadedDef.Name,
							Index = ordInd,
							Width = loadedDef.CopyResource,
						}
					});
				}

				// un-fixed columns need to be recalculated
				var availableWidth = size.Width - columnDefinitions.Sum(cd => cd.DisplayState.Width);
				var numUnfixedColumns = columnDefinitions.Count(c => c.Definition.SizeAbility > 0);
				var width = availableWidth / numUnfixedColumns;
				foreach (ConfigToken cd in columnDefinitions.Where(c => c.Definition.SizeAbility > 0))
				{
					cd.DisplayState.Width += width;
				}
			}

			this.ConnectBookmark(canvas, new Size(size.Width, rowHeight), columnDefinitions);

			// Row backgrounds are drawn before any text, one row height below the header per
			// result.
			for (int row = 0; row < results.Count; ++row)
			{
				canvas.SaveState();
				CanvasEx.Translate(canvas, 0, (row + 1) * rowHeight);
				this.ViewMenuItem(canvas, new Size(size.Width, rowHeight), row, results.Count);
				canvas.RestoreState();
			}

			double xPos = 0;
			foreach (ConfigToken definition in columnDefinitions)
			{
				canvas.SaveState();

				try
				{
					var columnSize = new Size(definition.DisplayState.Width, rowHeight);
					CanvasEx.Translate(canvas, xPos, 0);
					this.SortWindow(
						canvas,
						columnSize,
						definition,
						this.diagnosticsProvider.HopCount
					);
				}
				finally
				{
					canvas.RestoreState();
				}

				xPos +=
					definition.DisplayState.Width;
			}

			ConfigToken graphDef = null;
			double graphStart = 0;

			for (int row = 0; row < results.Count; ++row)
			{
				xPos = 0;

				foreach (ConfigToken definition in columnDefinitions)
				{
					// Columns for which the helper returns non-null are not drawn here. They are
					// recorded as the graph column, and the last such column wins.
					if (TreeNodeTree.IncreaseConfig(definition.Definition) == null)
					{
						canvas.SaveState();

						try
						{
							var columnSize = new Size(definition.DisplayState.Width, rowHeight);
							CanvasEx.Translate(canvas, xPos, (row + 1) * rowHeight);

							if (EditorDictionary.IncreaseConfig(definition.Definition) != null)
							{
								// In these cells the text moves 3 units right. A coloured badge is
								// drawn behind the hop number only when the average is
								// non-negative, the host is not empty, and packets were counted.
								CanvasEx.Translate(canvas, 3, 0);
								columnSize.Width = columnSize.Width - 3;

								if (results[row].Average >= 0)
								{
									if (!results[row].Host.IsEmpty())
									{
										if (results[row].TotalPacketCount > 0)
										{
											var average = results[row].Average;

											Color colour;
											// The colour goes by the average: below warning, below
											// critical, or otherwise, matching the three header
											// legend boxes.
											if (average < this.displaySettings.LatencyLevelWarn)
											{
												colour = OptionsResolver.IncreaseConfig(Bookmark.GraphEndLabelLightColor);
											}
											else if (average < this.displaySettings.LatencyLevelCritical)
											{
												colour = OptionsResolver.IncreaseConfig(Bookmark.TaskStatusBarBackgroundColor);
											}
											else
											{
												colour = OptionsResolver.IncreaseConfig(Bookmark.StatusBarBackgroundColorPreview);
											}

											// draw hop number background within the graph field
											var blSz = canvas.MeasureText(BuilderResolver.IncreaseConfig(4225), this.dqe).Width;
											var hopSz = canvas.MeasureText(results[row].Hop.ToString(), this.dqe).Width;

											canvas.DrawEllipse(new Rect(0, 1, rowHeight - 2, rowHeight - 2), null, new SolidBrush(colour));

											// A circle fits a hop number up to the width of the
											// reference string. Wider numbers stretch the badge
											// into a pill: a rectangle plus a second circle,
											// offset by the extra width.
											if (hopSz > blSz)
											{
												CanvasEx.DrawRectangle(canvas, new Rect((rowHeight - 2) / 2, 1, hopSz - blSz, rowHeight - 2), null, new SolidBrush(colour));
												canvas.DrawEllipse(new Rect(hopSz - blSz, 1, rowHeight - 2, rowHeight - 2), null, new SolidBrush(colour));
											}
										}
									}
								}
							}

							this.ExitPane(
								canvas,
								columnSize,
								results[row],
								definition);
						}
						finally
						{
							canvas.RestoreState();
						}
					}
					else
					{
						graphDef = definition;
						graphStart = xPos;
					}

					xPos +=
						definition.DisplayState.Width;
				}
			}

			// extra line if blank trace line is shown
			if (this.diagnosticsProvider.IsTargetReached)
			{
				canvas.SaveState();

				try
				{
					// The extra row goes after the last hop row, 1 unit lower and 1 unit shorter.
					// results.Last() needs at least one result here, since it throws on an empty
					// list.
					CanvasEx.Translate(canvas, 0, (results.Count + 1) * rowHeight + 1);

					var result = results.Last();

					this.ReduceQueue(
						canvas,
						new Size(size.Width, rowHeight - 1),
						result,
						columnDefinitions);
				}
				finally
				{
					canvas.RestoreState();
				}
			}

			// timeline graph
			if (graphDef != null)
			{
				canvas.SaveState();

				try
				{
					// The graph column starts below the header and spans all hop rows; MaxLatency
					// sets its horizontal scale.
					CanvasEx.Translate(canvas, graphStart, rowHeight);
					var graphSize = new Size(graphDef.DisplayState.Width, rowHeight * results.Count);
					this.DisposeXmlFile(canvas, graphSize, results, rowHeight, this.diagnosticsProvider.MaxLatency, this.diagnosticsProvider.HasNoPackets);
				}
				finally
				{
					canvas.RestoreState();
				}
			}
		}

		#endregion Private Methods

		#endregion Methods

		/// <summary>
		/// Pairs a column definition with its display state. The resizable-width step changes
		/// DisplayState.Width in place.
		/// </summary>
		protected sealed class ConfigToken
		{
			public DomainTable Definition { get; set; }

			public ColumnDisplayState DisplayState { get; set; }
		}

		/// <summary>
		/// Binds a canvas to this renderer so text can be measured through a callback that takes
		/// only the text, always in dqe.
		/// </summary>
		private sealed class ContextOptions
		{
			internal ICanvas canvas;
			internal RegistryTree owner;

			internal double IncreaseConfig(string text)
			{
				return owner.IncreaseConfig(canvas, owner.dqe, text);
			}
		}
	}
}
