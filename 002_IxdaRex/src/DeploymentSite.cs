using System.Diagnostics;
using AppKit;
using CoreGraphics;
using LocalizationResources;

namespace IxdaRex
{
	public sealed class DeploymentSite : PageOptions
	{
		/// <summary>
		/// The draw cell backing around the graph.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		ToolboxOptions cellBacking;

		/// <summary>
		/// The associated memory collection.
		/// </summary>
		MemoryCollection collection;

		/// <summary>
		/// Creates the graph cell with a fixed 18-point height by pinning MinSize and MaxSize to
		/// the same value; the zero width leaves the column free to size it horizontally.
		/// </summary>
		public DeploymentSite (MemoryCollection collection, BitmapInfo row, DomainTable column) : base(row, column)
		{
			this.collection = collection;

			// the backing around the graph
			CellBacking = new ToolboxOptions(Redraw);

			// set the graph cell's dimensions
			var size = new CGSize(0, 18);
			this.MinSize = size;
			this.MaxSize = size;
		}
			
		// flip the view so that the origin (0, 0) is at the upper left corner.
		public override bool IsFlipped {
			get {
				// A flipped view puts the origin at the top-left, so the 18-point rectangle in
				// DrawRect is measured down from the top edge of the cell.
				return true;
			}
		}

		/// <summary>
		/// Accesses DrawCell.
		/// </summary>
		public ToolboxOptions CellBacking {
			get {
				return this.cellBacking;
			}
			private set {
				this.cellBacking = value;
			}
		}

		/// <summary>
		/// Invokes whenever the row cell needs an update
		/// </summary>
		/// <param name="backing">The backing store of the row.</param>
		public override void RebuildControl(ActionInfo backing)
		{
			base.RebuildControl(backing);

			// Copies every statistic from the backing into the graph cell's own state, so the
			// graph draws from the values of the last rebuild rather than reading the backing
			// while it draws.
			this.CellBacking.DrawFullLoss = backing.IsEndPoint;
			this.CellBacking.IsInactive = !backing.HasResponded;
			this.CellBacking.Scale = backing.RouteMaxLatency;
			this.CellBacking.DrawLoss = !backing.ZeroSamplesInSet;
			this.CellBacking.Maximum = backing.Maximum;
			this.CellBacking.Minimum = backing.Minimum;
			this.CellBacking.Current = backing.LastLatency;
			this.CellBacking.Average = backing.Average;
			this.CellBacking.PacketLoss = backing.PacketLossPercent;
			// TotalPacketCount is cast to long here because the graph cell stores it as a long.
			this.CellBacking.SampleCount = (long)backing.TotalPacketCount;
		}

		public override void DrawRect (CoreGraphics.CGRect dirtyRect)
		{
			var context = NSGraphicsContext.CurrentContext.GraphicsPort;

			// fill graph cell's background
			context.SetFillColor(NSColor.Clear.CGColor);
			context.FillRect(dirtyRect);

			var rect = dirtyRect;
			// The drawing height is fixed at 18 points (after passing through ComponentProvider)
			// whatever the dirty rectangle's height, so the graph stays the same size when only
			// part of the cell is redrawn.
			rect.Height = ComponentProvider.IncreaseConfig(18);

			// draw the cell backing for that cell
			CellBacking.Draw(collection == MemoryCollection.timerPosition, context, rect, qo.rd);
		}

		/// <summary>
		/// Passed to the cell backing as its redraw callback, so a change in the backing marks this
		/// view for repainting on the next display pass.
		/// </summary>
		void Redraw ()
		{
			NeedsDisplay = true;
		}
	}
}
