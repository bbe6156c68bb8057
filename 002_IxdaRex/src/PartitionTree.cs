/*
 * Builds and refreshes a context menu for selected rows. The constructor appends seven items to
 * RootMenu in four groups split by separators. ReplaceRegistry recomputes each item's enabled
 * state and title from the current selection, with separate titles for none, one (using a name)
 * and many (using a count). The static helpers filter the rows: a row counts only when its
 * collector is not the Memory.addressHandle instance, and its running or paused state is read from
 * its Backing.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using LocalizationResources;
using System;
using Seldevel.Controller;
using System.Linq;

namespace IxdaRex
{
	/// <summary>
	/// Context menu for host rows.
	/// </summary>
	public sealed class PartitionTree : DockingPaneStream
	{
		/// <summary>
		/// Most items start with the title ReplaceRegistry uses for an empty selection. The sort
		/// item is never retitled there, and the reset item starts from a different title.
		/// </summary>
		public PartitionTree(ComponentEditor model, StreamManager block) : base(model, block)
		{
			// ExitOptions runs before any item is added, so the items below are appended after
			// whatever RootMenu already holds at that point.
			ExitOptions();

			RemoveFromSummaryItem = new NSMenuItem(ContextTree.ReplaceRegistry(10617))
			{
			};
			RootMenu.AddItem(RemoveFromSummaryItem);

			RootMenu.AddItem(NSMenuItem.SeparatorItem);

			ShowTargetWindowMenuItem = new NSMenuItem(ContextTree.ReplaceRegistry(2444))
			{
			};
			RootMenu.AddItem(ShowTargetWindowMenuItem);

			RootMenu.AddItem(NSMenuItem.SeparatorItem);

			SortTimegraphsMenuItem = new NSMenuItem(ContextTree.ReplaceRegistry(11273))
			{
			};
			RootMenu.AddItem(SortTimegraphsMenuItem);

			RootMenu.AddItem(NSMenuItem.SeparatorItem);

			StopCloseMenuItem = new NSMenuItem(ContextTree.ReplaceRegistry(10572))
			{
			};
			RootMenu.AddItem(StopCloseMenuItem);

			PauseMenuItem = new NSMenuItem(ContextTree.ReplaceRegistry(11109))
			{
			};
			RootMenu.AddItem(PauseMenuItem);

			ResumeMenuItem = new NSMenuItem(ContextTree.ReplaceRegistry(11188))
			{
			};
			RootMenu.AddItem(ResumeMenuItem);

			// This starting title comes from Strings rather than ContextTree; ReplaceRegistry
			// replaces it with its own zero, one or many title.
			ResetAndRestartMenuItem = new NSMenuItem(Strings.PlayButtonMenuReset)
			{
			};
			RootMenu.AddItem(ResetAndRestartMenuItem);
		}

		/// <summary>
		/// Gets the remove from summary item.
		/// </summary>
		/// <value>The remove from summary item.</value>
		public NSMenuItem RemoveFromSummaryItem { get; protected set; }

		/// <summary>
		/// Gets the stop and close menu item.
		/// </summary>
		/// <value>The stop and close menu item.</value>
		public NSMenuItem StopCloseMenuItem { get; protected set; }

		/// <summary>
		/// Gets the pause menu item.
		/// </summary>
		/// <value>The pause menu item.</value>
		public NSMenuItem PauseMenuItem { get; protected set; }

		/// <summary>
		/// Gets the resume menu item.
		/// </summary>
		/// <value>The resume menu item.</value>
		public NSMenuItem ResumeMenuItem { get; protected set; }

		/// <summary>
		/// Gets the reset and restart menu item.
		/// </summary>
		/// <value>The reset and restart menu item.</value>
		public NSMenuItem ResetAndRestartMenuItem { get; protected set; }

		/// <summary>
		/// Gets the sort timegraphs menu item.
		/// </summary>
		/// <value>The sort timegraphs menu item.</value>
		public NSMenuItem SortTimegraphsMenuItem { get; protected set; }

		/// <summary>
		/// Gets the show target window menu item.
		/// </summary>
		/// <value>The show target window menu item.</value>
		public NSMenuItem ShowTargetWindowMenuItem { get; protected set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is all targets.
		/// </summary>
		/// <value><c>true</c> if this instance is all targets; otherwise, <c>false</c>.</value>
		public bool IsAllTargets { get; internal set; }

		/// <summary>
		/// The base refresh runs first, so any state it assigns to these items is then overwritten
		/// here.
		/// </summary>
		public override void ReplaceRegistry()
		{
			base.ReplaceRegistry();

			var op = yn.Invoke();
			// These are rows with an active collector; they drive the show, stop, timegraph and
			// remove items and feed the running and paused lists.
			var selectedRunningCollectors = op.Where(HasActiveCollector).ToList();
			// Distinct collapses rows that share a collector, so reset counts collectors, not
			// rows: rows A and B on collector C1 plus row D on C2 give a count of 2.
			var selectedCollectors = yn.Invoke()
				.Select(GetCollector)
				.Where(IsActiveCollector)
				.Distinct()
				.ToList();
			var selectedRunning = selectedRunningCollectors
				.Where(IsRunning)
				.ToList();
			var selectedPaused = selectedRunningCollectors
				.Where(IsPaused)
				.ToList();
			// Rows in any other status are left out: two running, one paused and one in another
			// status give 3, which selects the many-row titles formatted with 3.
			var totalSelectedRunning = selectedRunning.Count + selectedPaused.Count;

			if (totalSelectedRunning == 0)
			{
				ShowTargetWindowMenuItem.Enabled = false;
				ShowTargetWindowMenuItem.Title = ContextTree.ReplaceRegistry(2444);

				StopCloseMenuItem.Enabled = false;
				StopCloseMenuItem.Title = ContextTree.ReplaceRegistry(10572);

				ShowTimegraphMenuItem.Enabled = false;
				ShowTimegraphMenuItem.Title = ContextTree.ReplaceRegistry(10372);

				RemoveFromSummaryItem.Enabled = false;
				RemoveFromSummaryItem.Title = ContextTree.ReplaceRegistry(10617);
			}
			else if (totalSelectedRunning == 1)
			{
				ShowTargetWindowMenuItem.Enabled = true;
				ShowTargetWindowMenuItem.Title = ContextTree.ReplaceRegistry(2444);

				StopCloseMenuItem.Enabled = true;
				// With exactly one running or paused row, the title is formatted with the Backing
				// name of the first active row.
				StopCloseMenuItem.Title = string.Format(ContextTree.ReplaceRegistry(10656), selectedRunningCollectors[0].Backing.Name);

				ShowTimegraphMenuItem.Enabled = true;
				ShowTimegraphMenuItem.Title = ContextTree.ReplaceRegistry(10372);

				RemoveFromSummaryItem.Enabled = true;
				RemoveFromSummaryItem.Title = string.Format(ContextTree.ReplaceRegistry(10709), selectedRunningCollectors[0].Backing.Name);
			}
			else
			{
				ShowTargetWindowMenuItem.Enabled = true;
				ShowTargetWindowMenuItem.Title = string.Format(ContextTree.ReplaceRegistry(10756), totalSelectedRunning);

				StopCloseMenuItem.Enabled = true;
				StopCloseMenuItem.Title = string.Format(ContextTree.ReplaceRegistry(10803), totalSelectedRunning);

				ShowTimegraphMenuItem.Enabled = true;
				ShowTimegraphMenuItem.Title = ContextTree.ReplaceRegistry(10872);

				RemoveFromSummaryItem.Enabled = true;
				RemoveFromSummaryItem.Title = string.Format(ContextTree.ReplaceRegistry(10909), totalSelectedRunning);
			}

			// This is applied after the enable logic, so when IsAllTargets is true the remove item
			// is hidden whatever the selection.
			RemoveFromSummaryItem.Hidden = IsAllTargets;

			if (selectedCollectors.Count == 0)
			{
				ResetAndRestartMenuItem.Enabled = false;
				ResetAndRestartMenuItem.Title = ContextTree.ReplaceRegistry(10972);
			}
			else if (selectedCollectors.Count == 1)
			{
				ResetAndRestartMenuItem.Enabled = true;
				// A collector without a TargetHost, or with a null PreferredName, is formatted
				// with an empty string instead.
				ResetAndRestartMenuItem.Title = string.Format(ContextTree.ReplaceRegistry(11007), selectedCollectors[0].TargetHost?.PreferredName ?? string.Empty);
			}
			else
			{
				ResetAndRestartMenuItem.Enabled = true;
				ResetAndRestartMenuItem.Title = string.Format(ContextTree.ReplaceRegistry(11050), selectedCollectors.Count);
			}

			// Pause considers only running rows and resume only paused ones, so a mixed selection
			// can enable both with different counts.
			if (selectedRunning.Count == 0)
			{
				PauseMenuItem.Enabled = false;
				PauseMenuItem.Title = ContextTree.ReplaceRegistry(11109);
			}
			else if (selectedRunning.Count == 1)
			{
				PauseMenuItem.Enabled = true;
				PauseMenuItem.Title = string.Format(ContextTree.ReplaceRegistry(11134), selectedRunning[0].Backing.Name);
			}
			else
			{
				PauseMenuItem.Enabled = true;
				PauseMenuItem.Title = string.Format(ContextTree.ReplaceRegistry(11153), selectedRunning.Count);
			}

			if (selectedPaused.Count == 0)
			{
				ResumeMenuItem.Enabled = false;
				ResumeMenuItem.Title = ContextTree.ReplaceRegistry(11188);
			}
			else if (selectedPaused.Count == 1)
			{
				ResumeMenuItem.Enabled = true;
				ResumeMenuItem.Title = string.Format(ContextTree.ReplaceRegistry(11215), selectedPaused[0].Backing.Name);
			}
			else
			{
				ResumeMenuItem.Enabled = true;
				ResumeMenuItem.Title = string.Format(ContextTree.ReplaceRegistry(11236), selectedPaused.Count);
			}
		}

		static bool HasActiveCollector(DriveService a)
		{
			return IsActiveCollector(GetCollector(a));
		}

		static Seldevel.Controller.ICollector GetCollector(DriveService a)
		{
			// A row with no Backing yields null here rather than throwing.
			return a.Backing?.Collector;
		}

		static bool IsActiveCollector(Seldevel.Controller.ICollector collector)
		{
			// The check is by reference, so only that exact instance marks a row as inactive; an
			// equal but distinct object still counts as active.
			return !ReferenceEquals(collector, Memory.addressHandle);
		}

		static bool IsRunning(DriveService a)
		{
			// Backing is read directly; this is applied only to rows taken from
			// selectedRunningCollectors.
			return a.Backing.ReplaceRegistry == CollectorStatus.Running;
		}

		static bool IsPaused(DriveService a)
		{
			return a.Backing.ReplaceRegistry == CollectorStatus.Paused;
		}
	}
}
