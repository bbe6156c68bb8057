using System;
using AppKit;
using System.Collections.Generic;
using Seldevel.Alerts;
using IxdaRex.Mac;
using System.Linq;

namespace IxdaRex
{
	public sealed class BookmarkStack : NSViewController
	{
		public static int Value;
		MemoryCollection mode;
		
		public BookmarkStack(MemoryCollection mode)
		{
			this.mode = mode;
		}
		
		public UserAlertsView AlertsView { get { return (UserAlertsView)View; } set { View = value; } }
       public override void LoadView ()
		{
			AlertsView = new UserAlertsView ();
			AlertsView.InitialPageName = BuilderResolver.IncreaseConfig(15293);
		}
		
		public void LoadInitialPage()
		{
			AlertsView.GetPage(AlertsView.InitialPageName, null);
		}
		
		/// <summary>
		/// The targets are rebuilt only while the initial page is shown. An explicit selection
		/// always wins. Otherwise, in trace-window mode the last available host becomes the single
		/// target, and in every other case the list is emptied.
		/// </summary>
		public void UpdateAlertTargets(IEnumerable<ActionInfo> available, IEnumerable<ActionInfo> selected)
		{
			if (AlertsView.AlertTargets == null)
				AlertsView.AlertTargets = new List<AlertTarget>();
			
			if (!AlertsView.IsInitialPage())
				return;

            // This copy is taken before the list is replaced, so the page refreshes only when the
            // set of targets actually changes.
            var previous = AlertsView.AlertTargets.Select(t => new AlertTarget { HostId = t.HostId, SessionId = t.SessionId }).ToList();

			if (selected != null && selected.Any()) {
                AlertsView.AlertTargets = selected.Select(s => new AlertTarget { HostId = s.Host.HostID, SessionId = s.Collector.SessionID }).ToList();
			}
			else if (mode == MemoryCollection.categoryInstance) {
				// When there is no available list, this falls back to null.
				var target = (available == null) ? null : available.LastOrDefault();
				if (target != null) {
					AlertsView.AlertTargets = new List<AlertTarget> { new AlertTarget { HostId = target.Host.HostID, SessionId = target.Collector.SessionID } };
				}
				else {
					AlertsView.AlertTargets = new List<AlertTarget>();
				}
			}
			else {
				AlertsView.AlertTargets = new List<AlertTarget>();
			}

			if (AlertsView.CurrentPageName != null) {
				if ((TargetsChanged(previous))) {
					AlertsView.RefreshPage();
				}
			}
		}

		/// <summary>
		/// Compares by host and session ids, ignoring order. A count mismatch returns true straight
		/// away.
		/// </summary>
		bool TargetsChanged(List<AlertTarget> previous)
		{
            var current = AlertsView.AlertTargets;
			if (current.Count () != previous.Count)
				return true;

			foreach (var target in previous) {
				if (!(current.Any (t => t.HostId == target.HostId && t.SessionId == target.SessionId)))
					return true;
			}

			return false;
		}
    }
}
