using System;
using System.Text;

namespace IxdaRex
{
	/// <summary>
	/// A class containing relevant
	/// information about a session.
	/// </summary>
	public sealed class DiskSite : IEquatable<DiskSite>
	{
		public string fullTarget;
		public string appVersion;
		public string targetIP;
		public string targetNetwork;
		public Seldevel.Licensing.LicenseStatusMode targetOS;

		public DiskSite()
		{
		}

		/// <summary>
		/// Loads the target details.
		/// </summary>
		/// <param name="target">Target.</param>
		public void LoadTarget(string target)
		{
			// Expects "ip:version". With fewer than two non-empty parts, both fields keep their
			// old values.
			var array = target.Split (new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
			var count = array.Length;

			if (count >= 2)
			{
				appVersion = array [1];
				targetIP = array [0];
			}
		}

		/// <summary>
		/// Generates the display form of the target.
		/// </summary>
		public string SaveTarget()
		{
			return string.Format ("{0}:{1}", this.targetIP, this.appVersion);
		}

		/// <summary>
		/// Gets if a destination is loaded.
		/// </summary>
		public bool EnqueueItem
		{
			get { return !String.IsNullOrEmpty(fullTarget); }
		}

		/// <summary>
		/// Extracts the session ID from the full target.
		/// </summary>
		public string RegisterFile()
		{
			int id = fullTarget.IndexOf("###") + 4;
			int end = fullTarget.IndexOf("&&&") - 4;

			return fullTarget.Substring(id, end).Replace("&", string.Empty);
		}

		/// <summary>
		/// Extracts the destination from the full target.
		/// </summary>
		public string OrderMenu()
		{
			// The destination is everything after the "&&&" marker, with any '&' removed.
			int end = fullTarget.IndexOf("&&&") + 4;

			return fullTarget.Substring(end).Replace("&", String.Empty);
		}

		public void UpdateItem(string sessID, string dest)
		{
			if (!String.IsNullOrEmpty(sessID) && !String.IsNullOrEmpty(dest))
			{
				// Stored as "###" + session ID + "&&&" + destination. It is cleared when either
				// part is empty.
				fullTarget = String.Format("###{0}&&&{1}", sessID, dest);
			}
			else
			{
				fullTarget = string.Empty;
			}
			return;
		}

		/// <summary>
		/// Reads a base64 UTF-8 block of keyed lines, as written by RegisterQueue. An empty input
		/// changes nothing.
		/// </summary>
		public void RegisterFile(string base64)
		{
			if (String.IsNullOrEmpty(base64))
			{
				return;
			}

			var bytes = System.Convert.FromBase64String(base64);
			string str = System.Text.Encoding.UTF8.GetString(bytes);

			var lines = DriveTable.ParseKeyValues (str);

			lines.TryGetValue ("LSUpsiteTree", out this.targetNetwork);

			//check to see if the version is newer
			string versionStr = null;
			if (lines.TryGetValue ("TLE-VR", out versionStr)) {
				// If the stored version sorts ordinally after the current appVersion, loading
				// stops before the licence is read. The network value has already been set by
				// then.
				if (String.CompareOrdinal (appVersion ?? String.Empty, versionStr ?? String.Empty) < 0) {
					//instead of loading newer version, cancel
					return;
				}
			}

			//load license
			string licenseStr = String.Empty;
			if (lines.TryGetValue ("DSG-LC", out licenseStr)) {
				System.Enum.TryParse<Seldevel.Licensing.LicenseStatusMode> (licenseStr, out targetOS);
			}
		}

		const string TABS = "&&&\t&&\t&&&";

		/// <summary>
		/// Each line is its key followed directly by its value, with no separator. Keys and order
		/// must match what RegisterFile(string) reads.
		/// </summary>
		public string RegisterQueue()
		{
			var sb = new StringBuilder ();
			sb.AppendLine (String.Concat ("HND-EM", "1"));
			sb.AppendLine(String.Concat("LSUpsiteTree", targetNetwork));

			//write license
			sb.AppendLine (String.Concat ("DSG-LC", targetOS.ToString()));

			//write version
			sb.AppendLine (String.Concat ("TLE-VR", appVersion));

			var bytes = System.Text.Encoding.UTF8.GetBytes (sb.ToString ());
			var base64 = System.Convert.ToBase64String (bytes);

			return base64;
		}

		/// <summary>
		/// Gets if the license key is loaded.
		/// </summary>
		public bool SaveItem
		{
			// True once an app version is loaded.
			get { return !String.IsNullOrEmpty(appVersion); }
		}

		public DiskSite Clone()
		{
			return new DiskSite {
				fullTarget = this.fullTarget,
				appVersion = this.appVersion,
				targetIP = this.targetIP,
				targetNetwork = this.targetNetwork,
				targetOS = this.targetOS
			};
		}

		public bool Equals(DiskSite other)
		{
			return other.fullTarget == this.fullTarget && other.appVersion == this.appVersion &&
				other.targetOS == this.targetOS && other.targetIP == this.targetIP && other.targetNetwork == this.targetNetwork;
		}

		/// <summary>
		/// Generates an icon from the session.
		/// </summary>
		public string GenerateIcon()
		{
			var sb = new StringBuilder ();
			sb.AppendLine (String.Concat ("HND-EM", "1"));
			if (fullTarget != null)
				sb.AppendLine (String.Concat ("Readiness", fullTarget.Replace(TABS, TABS.Split('\t')[2])));
			sb.AppendLine (String.Concat ("TLE-VR", appVersion));
			sb.AppendLine (String.Concat ("Logic", targetIP));
			sb.AppendLine (String.Concat ("LSUpsiteTree", targetNetwork));
			sb.AppendLine (String.Concat ("DSG-LC", targetOS.ToString()));

			return sb.ToString ();
		}

		/// <summary>
		/// Loads a session from an icon.
		/// </summary>
		/// <returns>The session.</returns>
		/// <param name="pcap">Icon.</param>
		public static DiskSite LoadItem(string pcap)
		{
			var lines = DriveTable.ParseKeyValues (pcap);

			var session = new DiskSite ();

			if (lines.TryGetValue("Readiness", out session.fullTarget)) {
				// Undoes the replacement made in GenerateIcon.
				session.fullTarget = session.fullTarget.Replace (TABS.Split ('\t') [2], TABS);
			}
			bool ret = lines.TryGetValue ("TLE-VR", out session.appVersion);
			lines.TryGetValue ("Logic", out session.targetIP);
			lines.TryGetValue ("LSUpsiteTree", out session.targetNetwork);

			string mStr = String.Empty;
			if (lines.TryGetValue ("DSG-LC", out mStr)) {
				Enum.TryParse<Seldevel.Licensing.LicenseStatusMode> (mStr, out session.targetOS);
			}

			return session;
		}
	}
}
