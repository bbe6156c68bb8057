using System;
using System.Globalization;
using System.Threading;
using IxdaRex;
using LocalizationResources;
using Seldevel.Utils;

namespace Seldevel.Share
{
	public class ShareEntry
	{
		/// <summary>
		/// The name or IP address of the host this share entry targets.
		/// </summary>
		public string Target { get; set; }

		/// <summary>
		/// The time this host was last proactively shared to the web.
		/// </summary>
		public DateTime ShareTime { get; set; }

		/// <summary>
		/// The URL to view this host's share.
		/// </summary>
		public string URL { get; set; }
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Seldevel.Share.ShareEntry"/> class.
		/// </summary>
		public ShareEntry ()
		{
		}

		/// <summary>
		/// Returns a formatted string representing this share entry.
		/// </summary>
		public override string ToString ()
		{
			// Elapsed time is measured against local DateTime.Now, so the text changes on every
			// call and depends on ShareTime being in the same clock as Now.
			return string.Concat (Target, Strings.SharedFormat, TimeSpanParser.TimeSpanToDisplay (DateTime.Now - ShareTime, true), Strings.EntryFormat);
		}

		/// <summary>
		/// Determines whether the specified <see cref="object"/> is equal to the current <see cref="Seldevel.Share.ShareEntry"/>.
		/// </summary>
		public override bool Equals (object obj)
		{
			// A null obj also fails the "as" cast, so both tests reject the same input.
			if ((obj as ShareEntry) == null || obj == null)
				return false;
			
			ShareEntry other = obj as ShareEntry;
			return other.Target == Target
				&& other.ShareTime == ShareTime
				&& other.URL == URL;
		}

		/// <summary>
		/// Calculate a hash code for this object.
		/// </summary>
		public override int GetHashCode ()
		{
			// Hashes the same three fields that Equals compares, so equal entries always hash
			// equally; ShareTime is formatted with the current culture.
			return string.Format ("{0}:{1}:{2}" , Target, ShareTime, URL).GetHashCode (); 
		}

		/// <summary>
		/// A string containing a human-readable representation of when the host was last proactively shared to the web.
		/// </summary>
		public string DisplayDate {
			get {
				CultureInfo ci = Thread.CurrentThread.CurrentCulture;
				// ToLocalTime treats an Unspecified kind as UTC, so ShareTime should be set with a
				// known DateTimeKind.
				DateTime localShareTime = ShareTime.ToLocalTime ();
				var str1 = localShareTime.ToString (ci.DateTimeFormat.ShortDatePattern);
				var str2 = localShareTime.ToString (ci.DateTimeFormat.ShortTimePattern);
				return string.Format (Strings.ShareEntryDateFormat , str1 , str2 );
			}
		}
	}
}
