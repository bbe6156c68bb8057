using System;
using System.Collections.Generic;
using System.Diagnostics;
using AppKit;
using CoreGraphics;
using Foundation;
using Seldevel.Settings;
using LocalizationResources;

namespace IxdaRex
{
	public class BitmapInfo : NSTableRowView
	{
		/// <summary>
		/// Converts the current column index of the table view into the raw column index.
		/// </summary>
		/// <param name="currentColumnIndex">Current column index</param>
		public delegate int DeviceSettings (int currentColumnIndex);

		/// <summary>
		/// The height of the view.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		float height;

		/// <summary>
		/// Occurs when the row's cells are to be updated
		/// </summary>
		public event Action<BitmapInfo> CellsUpdateRequested;

		/// <summary>
		/// The status cell for the corresponding host at this row.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		Domain statusCell;

		/// <summary>
		/// The sample count cell for the corresponding host at this row.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		PageOptions sampleCountCell;

		/// <summary>
		/// The IP cell for the corresponding host at this row.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		ConfigResolver ipCell;

		/// <summary>
		/// The name cell for the corresponding host at this row.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		PageOptions nameCell;

		/// <summary>
		/// The setting cell for the corresponding host at this row.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		PageOptions settingCell;

		/// <summary>
		/// The error cell for the corresponding host at this row.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		PageOptions errorCell;

		/// <summary>
		/// The average cell for the corresponding host at this row.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		PageOptions averageCell;

		/// <summary>
		/// The minimum cell for the corresponding host at this row.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		PageOptions minimumCell;

		/// <summary>
		/// The maximum cell for the corresponding host at this row.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		PageOptions maximumCell;

		/// <summary>
		/// The current cell for the corresponding host at this row.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		PageOptions currentCell;

		/// <summary>
		/// The jitter cell for the corresponding host at this row.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		PageOptions jitterCell;

		/// <summary>
		/// The packet loss cell for the corresponding host at this row.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		PageOptions packetLossCell;

		/// <summary>
		/// The latency graph cell for the corresponding host at this row.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		DeploymentSite latencyGraphCell;

		/// <summary>
		/// The backing store for this <see cref="BitmapInfo"/>.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		ActionInfo backing;

		/// <summary>
		/// The column headers for this <see cref="BitmapInfo"/>.
		/// </summary>
		protected TextFileType qz;

		/// <summary>
		/// A function that converts the current column index into the raw column index.
		/// </summary>
		DeviceSettings columnIndexConverter;

		/// <summary>
		/// Accesses the containing memory collection
		/// </summary>
		protected MemoryCollection rb;

		/// <summary>
		/// The dialog stack for this <see cref="BitmapInfo"/>.
		/// </summary>
		DialogStack dialogStack;

		/// <summary>
		/// The display settings of this application.
		/// </summary>
		public readonly DisplaySettings rd;

		/// <summary>
		/// Gets the cells of this row.
		/// </summary>
		/// <value>The cells.</value>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		Dictionary<int, PageOptions> cells = new Dictionary<int, PageOptions> ();

		/// <summary>
		/// Initializes a new instance of <see cref="BitmapInfo"/>.
		/// </summary>
		public BitmapInfo (MemoryCollection collection, DisplaySettings displaySettings, TextFileType columns, DeviceSettings columnIndexConverter, DialogStack dialogStack)
		{
			rd = displaySettings;
			this.dialogStack = dialogStack;
			rb = collection;
			qz = columns;
			this.columnIndexConverter = columnIndexConverter;

			// Rows in the timerPosition collection are one point taller than other rows, which
			// leaves room for the separator line that DrawBackground strokes along their bottom
			// edge.
			Height = collection == MemoryCollection.timerPosition ? 19 : 18;
		}

		/// <summary>
		/// Gets and sets the Height property of this view.
		/// </summary>
		/// <value>The height.</value>
		public float Height {
			get {
				return height;
			}
			protected set {
				height = value;
			}
		}

		/// <summary>
		/// Accesses Cells
		/// </summary>
		public Dictionary<int, PageOptions> Cells {
			get {
				return cells;
			}
			private set {
				cells = value;
			}
		}

		/// <summary>
		/// Accesses StatusCell
		/// </summary>
		public Domain StatusCell {
			get {
				return statusCell;
			}
			protected set {
				statusCell = value;
			}
		}

		/// <summary>
		/// Accesses SampleCountCell
		/// </summary>
		public PageOptions SampleCountCell {
			get {
				return sampleCountCell;
			}
			protected set {
				sampleCountCell = value;
			}
		}

		/// <summary>
		/// Accesses IPCell
		/// </summary>
		public ConfigResolver IPCell {
			get {
				return ipCell;
			}
			protected set {
				ipCell = value;
			}
		}

		/// <summary>
		/// Accesses NameCell
		/// </summary>
		public PageOptions NameCell {
			get {
				return nameCell;
			}
			protected set {
				nameCell = value;
			}
		}

		/// <summary>
		/// Accesses SettingCell
		/// </summary>
		public PageOptions SettingCell {
			get {
				return settingCell;
			}
			protected set {
				settingCell = value;
			}
		}

		/// <summary>
		/// Accesses ErrorCell
		/// </summary>
		public PageOptions ErrorCell {
			get {
				return errorCell;
			}
			protected set {
				errorCell = value;
			}
		}

		/// <summary>
		/// Accesses AverageCell
		/// </summary>
		public PageOptions AverageCell {
			get {
				return averageCell;
			}
			protected set {
				averageCell = value;
			}
		}

		/// <summary>
		/// Accesses MinimumCell
		/// </summary>
		public PageOptions MinimumCell {
			get {
				return minimumCell;
			}
			protected set {
				minimumCell = value;
			}
		}

		/// <summary>
		/// Accesses MaximumCell
		/// </summary>
		public PageOptions MaximumCell {
			get {
				return maximumCell;
			}
			protected set {
				maximumCell = value;
			}
		}

		/// <summary>
		/// Accesses CurrentCell
		/// </summary>
		public PageOptions CurrentCell {
			get {
				return currentCell;
			}
			protected set {
				currentCell = value;
			}
		}

		/// <summary>
		/// Accesses JitterCell
		/// </summary>
		public PageOptions JitterCell {
			get {
				return jitterCell;
			}
			protected set {
				jitterCell = value;
			}
		}

		/// <summary>
		/// Accesses PacketLossCell
		/// </summary>
		public PageOptions PacketLossCell {
			get {
				return packetLossCell;
			}
			protected set {
				packetLossCell = value;
			}
		}

		/// <summary>
		/// Accesses LatencyGraphCell
		/// </summary>
		public DeploymentSite LatencyGraphCell {
			get {
				return latencyGraphCell;
			}
			protected set {
				latencyGraphCell = value;
			}
		}

		/// <summary>
		/// Accesses Backing
		/// </summary>
		public ActionInfo Backing {
			get {
				return backing;
			}
			protected set {
				backing = value;
			}
		}

		/// <summary>
		/// Selects the row
		/// </summary>
		public override bool Selected {
			get {
				try {
					return base.Selected;
				} catch (Exception e) {
					// Exceptions are reported and swallowed here, so a failure reads as "not
					// selected" instead of propagating into AppKit.
					ProcessSite.Instance.IncreaseConfig (e);
				}

				return default(bool);
			}
			set {
				try {
					// Only a real change of selection refreshes the cells and the display, which
					// avoids repainting when AppKit sets the same value again.
					if (base.Selected != value) {
						base.Selected = value;

						CopyResource ();

						NeedsDisplay = true;
					}
				} catch (Exception e) {
					ProcessSite.Instance.IncreaseConfig (e);
				}
			}
		}

		/// <summary>
		/// Gets a specific cell from its collection by raw index.
		/// </summary>
		/// <returns>The cell.</returns>
		/// <remarks>The <paramref name="rawColumnIndex"/> is the index that is NOT offset by the columns in the memory table, unlike
		/// the other <see cref="IncreaseConfig"/>`s in <see cref="BitmapInfo"/>.</remarks>
		public virtual PageOptions IncreaseConfig (int rawColumnIndex)
		{
			PageOptions cell;

			// Cells are created lazily, once per raw column index, and cached. Later calls return
			// the same view, so a column's cell is never rebuilt.
			if (Cells.TryGetValue (rawColumnIndex, out cell)) {
				return cell;
			} else {
				DomainTable column = qz[rawColumnIndex];
				// The checks run in order: graph column, then status column, then IP column, then
				// the plain text columns matched by name. A column that matches more than one
				// check takes the first match.
				if (TreeNodeTree.IncreaseConfig (column) != null) {
					cell = LatencyGraphCell = new DeploymentSite (rb, this, column);
				} else if (EditorDictionary.IncreaseConfig (column) != null) {
					cell = StatusCell = new Domain (rb, this, column);
				} else if (DialogInvoker.IncreaseConfig (column) != null) {
					cell = IPCell = new ConfigResolver (rb, this, column);
					// Only the IP cell can raise a row update request; this forwards it through
					// CellsUpdateRequested.
					IPCell.LinkClicked += OnCellsUpdateRequested;
				} else {
					cell = new PageOptions (this, column);
					string name = column.Name;
					if (name == BuilderResolver.IncreaseConfig (4253)) {
						SampleCountCell = cell;
					} else if (name == BuilderResolver.IncreaseConfig (4264)) {
						NameCell = cell;
					} else if (name == BuilderResolver.IncreaseConfig (4279)) {
						SettingCell = cell;
					} else if (name == BuilderResolver.IncreaseConfig (4300)) {
						ErrorCell = cell;
					} else if (name == BuilderResolver.IncreaseConfig (4307)) {
						AverageCell = cell;
					} else if (name == BuilderResolver.IncreaseConfig (4322)) {
						MinimumCell = cell;
					} else if (name == BuilderResolver.IncreaseConfig (4337)) {
						MaximumCell = cell;
					} else if (name == BuilderResolver.IncreaseConfig (4354)) {
						CurrentCell = cell;
					} else if (name == BuilderResolver.IncreaseConfig (4369)) {
						JitterCell = cell;
					} else if (name == BuilderResolver.IncreaseConfig (4382)) {
						PacketLossCell = cell;
					} else {
						// A column that matches none of the known kinds or names throws, and
						// ViewAtColumn catches this and returns no view for that column.
						throw new NotImplementedException (BuilderResolver.IncreaseConfig (4403));
					}
				}

				// A cell created after the row already has data is filled at once; without this it
				// would stay empty until the next RebuildControl call.
				if (Backing != null) {
					cell.RebuildControl (Backing);
				}

				// Add runs only after the cache miss above, so the same index is never added
				// twice.
				Cells.Add (rawColumnIndex, cell);

				return cell;
			}
		}

		/// <summary>
		/// Invokes whenever the row cells need an update
		/// </summary>
		/// <param name="backing">The backing store of the row.</param>
		public virtual void RebuildControl (ActionInfo backing)
		{
			// The backing is stored before the cells are rebuilt so that any cell created later by
			// IncreaseConfig receives the same data.
			Backing = backing;

			foreach (var v in Cells) {
				v.Value.RebuildControl (Backing);
			}
		}

		/// <summary>
		/// Obtains the view object for the client and place in the cell.
		/// </summary>
		/// <returns>The at column.</returns>
		/// <param name="column">Column.</param>
		public override NSView ViewAtColumn (nint column)
		{
			try {
				// The visible column index from AppKit is converted to the raw index before the
				// cache lookup, so the cells stay keyed by raw column even when the user reorders
				// the columns.
				return IncreaseConfig (columnIndexConverter (DialogTable.IncreaseConfig (column)));
			} catch (Exception e) {
				ProcessSite.Instance.IncreaseConfig (e);
			}

			return default(NSView);
		}

		/// <summary>
		/// Draws the row's background.
		/// </summary>
		public override void DrawBackground (CGRect dirtyRect)
		{
			try {
				var context = NSGraphicsContext.CurrentContext.GraphicsPort;

				context.SetFillColor (NSColor.ControlBackground.CGColor);
				context.FillRect (this.Bounds);

				if (rb == MemoryCollection.timerPosition) {
					// The 2-point line runs along the bottom edge, Bounds.Height. It separates the
					// timerPosition rows from whatever rows come next.
					context.MoveTo (WindowLayout.IncreaseConfig (0), this.Bounds.Height);
					context.AddLineToPoint (this.Bounds.Width, this.Bounds.Height);
					context.SetStrokeColor (VectorStack.IncreaseConfig (ReferenceStack.FromRgbF (0f, 0f, 0.72f, 1f)));
					context.SetLineWidth (ComponentProvider.IncreaseConfig (2));
					context.StrokePath ();
				}
			} catch (Exception e) {
				ProcessSite.Instance.IncreaseConfig (e);
			}
		}

		/// <summary>
		/// Draws a row selection.
		/// </summary>
		public override void DrawSelection (CGRect dirtyRect)
		{
			try {
				var context = NSGraphicsContext.CurrentContext.GraphicsPort;

				// A selected row is drawn in the strong selection colour only while its window is
				// key; otherwise it uses the secondary colour, and an unselected row uses the
				// plain background.
				var color = Selected ? (Window.IsKeyWindow ? NSColor.AlternateSelectedControl : NSColor.SecondarySelectedControl) : NSColor.ControlBackground;

				context.SetFillColor(color.CGColor);

				var bounds = this.Bounds;
				// The fill is limited to 18 points, so the extra point of a timerPosition row
				// stays unselected and the separator line beneath it remains visible.
				bounds.Height = ComponentProvider.IncreaseConfig(18);

				context.FillRect(bounds);
			} catch (Exception e) {
				ProcessSite.Instance.IncreaseConfig (e);
			}
		}

		/// <summary>
		/// Updates the cells in this row.
		/// </summary>
		public void CopyResource ()
		{
			foreach (var v in Cells) {
				v.Value.CopyResource ();
			}
		}

		void OnCellsUpdateRequested (BitmapInfo row)
		{
			if (CellsUpdateRequested != null) {
				CellsUpdateRequested (row);
			}
		}
	}
}
