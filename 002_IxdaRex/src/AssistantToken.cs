using System;
using Seldevel.Persistence;

namespace IxdaRex {
	public static class AssistantToken {
		public static bool ShowHidden (this ISessionSnapshot session) {
			bool sameHost;
			string diffErrors = session.ShowHidden (out sameHost);
			return sameHost;
		}

		public static string ResumeMessage (this ISessionSnapshot session) {
			bool sameHost;
			return session.ShowHidden (out sameHost);
		}

		/// <summary>
		/// Resuming needs the session to be paused or active, and the parsed target must carry a
		/// non-empty hostname; sameHost is true only then.
		/// </summary>
		public static string ShowHidden (this ISessionSnapshot session, out bool sameHost) {
			if (session.State != SessionState.Pause && session.State != SessionState.Active) {
				sameHost = false;
				return "<font color=\"red\">Please pause\n our stop session\nbefore resuming!</font>";
			}
			bool hostInfo = !String.IsNullOrEmpty (TreeNode.ReplaceRegistry (session.OriginalTarget).Hostname);
			if (hostInfo) {
				sameHost = true;
				// sameHost was just set to true, so this always returns "(same host)".
				return sameHost ? "(same host)" : "";
			} else {
				sameHost = false;
				return "<font color=\"red\">Unique host targets must have <b>/hostname/</b></font>";
			}
		}
	}
}
