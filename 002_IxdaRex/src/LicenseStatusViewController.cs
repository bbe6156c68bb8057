/*
 * Controls a UserAlertsView and decides which host and session pairs it shows alerts for.
 * UpdateAlertTargets takes a copy of the current targets, then builds new ones. It uses the second
 * list if that list has items; in categoryInstance mode it uses the last entry of the first list,
 * or OptionsHelper.managerMap when that list is null; otherwise it leaves the targets empty. It
 * refreshes only when a page is shown and the targets changed.
 */
using System;

using AppKit;
using Foundation;
using System.Collections.Generic;
using Seldevel.Alerts;
using System.Linq;
using IxdaRex.Mac;

namespace IxdaRex
{
	public sealed class LicenseStatusViewController : NSViewController
	{
		#region Fields
		private MemoryCollection _notification;
		#endregion

		public LicenseStatusViewController (MemoryCollection notification)
		{
			_notification = notification;
		}

		#region Properties 

		new public UserAlertsView View {
			get {
				return base.View as UserAlertsView;
			}
			set {
				base.View = value;
			}
		}

		#endregion



		public override void LoadView ()
		{
			try {
				View = new UserAlertsView ();
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}


		public void ShowAlertsPage ()
		{
			View.GetPage (NSBundle.MainBundle.LocalizedString ("ActivatorAlert", null, null), DatabaseEventArgs.managerMap);

		}


		public void UpdateAlertTargets (IEnumerable<ActionInfo> one, IEnumerable<ActionInfo> two)
		{
			if (View.AlertTargets == null) {
				View.AlertTargets = new List<AlertTarget>();
			}

			// Copies are taken because View.AlertTargets is replaced below, and the comparison
			// needs the old host and session values.
			var originalTargets = View.AlertTargets.Select (CopyTarget).ToList ();

			if (two != null && two.Any ()) {

				// Assigned as a deferred query, so each later enumeration, including the Count and
				// Any calls in HasTargetsChanged, runs CreateTarget again.
				View.AlertTargets = two.Select (CreateTarget);
			} else if (_notification == MemoryCollection.categoryInstance) {
				var ti = one != null ? one.LastOrDefault () : OptionsHelper.managerMap;
				if (ti != null) {

					View.AlertTargets = new List<AlertTarget> {
						new AlertTarget {
							HostId = ti.Host.HostID,
							SessionId = ti.Collector.SessionID
						}
					};
				} else {
					View.AlertTargets = new List<AlertTarget> ();
				}
			} else {
				View.AlertTargets = new List<AlertTarget> ();
			}



			if (View.CurrentPageName != null) {

				if (this.HasTargetsChanged (originalTargets)) {
					View.RefreshPage ();
				}
			}

		}

		/// <summary>
		/// Reports a change when the counts differ or when any original pair is missing. Duplicates
		/// are not weighed: originals {(1,a),(1,a)} against new {(1,a),(2,b)} have equal counts and
		/// every original is found, so the result is false.
		/// </summary>
		private bool HasTargetsChanged (List<AlertTarget> originalTargets)
		{
			var targets = View.AlertTargets;

			if (targets.Count () != originalTargets.Count) {
				return true;
			}

			foreach (var target in originalTargets) {
				if (!targets.Any (x => x.HostId == target.HostId && object.Equals (x.SessionId, target.SessionId))) {
					return true;
				}
			}

			return false;
		}

		private static AlertTarget CopyTarget (AlertTarget target)
		{
			return new AlertTarget {
				HostId = target.HostId,
				SessionId = target.SessionId,
			};
		}

		private static AlertTarget CreateTarget (ActionInfo x)
		{
			return new AlertTarget {
				HostId = x.Host.HostID,
				SessionId = x.Collector.SessionID,
			};
		}
	}
}
