/*
 * Container view that keeps a scroll view filling its whole bounds and holds a table view
 * reference for callers. Its coordinates are flipped, and each resize re-frames the scroll view.
 * Exceptions from either path go to ProcessSite.Instance.IncreaseConfig instead of propagating.
 */
using System;
using AppKit;
using CoreGraphics;
using System.Diagnostics;

namespace IxdaRex
{
	public sealed class AspectLayout : NSView
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private NSScrollView scrollView;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		MethodCollection tableView;

		public AspectLayout() : base() { }

		public override bool IsFlipped
		{
			get
			{
				var result = false;

				try
				{
					// True makes AppKit measure y downward from the top edge of this view.
					result = true;
				}

				catch (Exception ex)
				{
					ProcessSite.Instance.IncreaseConfig(ex);
				}

				return result;
			}
		}
		public NSScrollView ScrollView
		{
			get
			{
				return this.scrollView;
			}

			set
			{
				this.scrollView = value;
			}
		}

		/// <summary>
		/// Only stored here; nothing in this class adds it to the view hierarchy or lays it out.
		/// </summary>
		public MethodCollection TableView
		{
			get
			{
				return this.tableView;
			}

			set
			{
				this.tableView = value;
			}
		}

		public override void ResizeSubviewsWithOldSize(CoreGraphics.CGSize oldSize)
		{
			try
			{
				// ScrollView must be set before the first resize; a null value throws here, and
				// the catch below receives the exception.
				this.ScrollView.Frame = new CGRect(WindowLayout.IncreaseConfig(0), WindowLayout.IncreaseConfig(0), this.Bounds.Width, this.Bounds.Height);
			}

			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}
	} /* AspectLayout */
} /* IxdaRex */
