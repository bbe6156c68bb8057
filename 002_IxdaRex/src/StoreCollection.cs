/*
 * Persisted user settings: target history, support ticket details, and version check state.
 * Attributes give string defaults, while the dates and the target history get their start values
 * in the constructor.
 */
using System;
using System.Collections.Generic;

using IxdaRex.Mac;
using Newtonsoft.Json;

using AppKit;
using Seldevel.Common;

namespace IxdaRex
{
	public sealed class StoreCollection : SerializableSettings
	{
		public StoreCollection () : base (ContextTree.ReplaceRegistry(1094))
		{
			// Both dates start one year before construction instead of at DateTime.MinValue.
			LastVersionCheckDate = DateTime.Now.AddYears (-1);
			DelayVersionNotificationTill = DateTime.Now.AddYears (-1);

			// The target history starts as a JSON array text of seven entries, the same form the
			// list setter writes.
			var c = new Newtonsoft.Json.Linq.JArray (new [] {
				ContextTree.ReplaceRegistry(1111),
				ContextTree.ReplaceRegistry(1150),
				ContextTree.ReplaceRegistry(1179),
				ContextTree.ReplaceRegistry(1210),
				ContextTree.ReplaceRegistry(1239),
				ContextTree.ReplaceRegistry(1278),
				ContextTree.ReplaceRegistry(1317)
			}).ToString ();
			TargetHistory = c;
		}

		[SerializableSetting]
		public string TargetHistory { get; set; }

		[SerializableSetting ("false")]
		public bool DebugMode { get; set; }

		[SerializableSetting ("")]
		public string SupportTicketEmail { get; set; }

		[SerializableSetting ("")]
		public string SupportTicketName { get; set; }

		[SerializableSetting ("true")]
		public bool SupportTicketSendImage { get; set; }

		[SerializableSetting ("")]
		public string LastCheckedVersionNumber { get; set; }

		[SerializableSetting]
		public DateTime LastVersionCheckDate { get; set; }

		[SerializableSetting ("0")]
		public NotifyVersionMethod NotifyVersionMethod { get; set; }

		[SerializableSetting]
		public DateTime DelayVersionNotificationTill { get; set; }

		[SerializableSetting ("")]
		public string LastVersioncheckResults { get; set; }

		[SerializableSetting ("")]
		public string ShareHistory { get; set; }

		public List<string> TargetHistoryAsList {
			get {
				try {
					// Stored text is read as a JSON string array first. Any failure falls back to
					// splitting on commas, so a plain value "a,b" still gives ["a","b"].
					return JsonConvert.DeserializeObject<List<string>> (TargetHistory);
				} catch {
					var c = TargetHistory.Split (',');
					return new List<string> (c);
				}
			}
			set {
				// Assigning a list always stores JSON array text, so later reads take the JSON
				// path.
				TargetHistory = new Newtonsoft.Json.Linq.JArray (value).ToString ();
			}
		}
	}
}
