/*
 * Holds the application's persisted settings. The base class receives a string looked up at index
 * 2664 of BuilderResolver's table, and each property marked SerializableSetting is stored, using
 * the attribute's argument as its default where one is given. The constructor sets both
 * version-check dates one year before construction time and fills TargetHistory with a JSON array
 * of seven strings from the same table. IncreaseConfig presents TargetHistory as a list of
 * strings.
 */
namespace IxdaRex
{
	using System;
	using System.Collections.Generic;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using Seldevel.Common;
	using IxdaRex.Mac;

	/// <summary>
	/// Set of application settings which are serialized and deserialized into a JSON file.
	/// </summary>
	public sealed class BuilderProvider : SerializableSettings
	{
		public BuilderProvider()
			: base(BuilderResolver.IncreaseConfig(2664))
		{
			this.LastVersionCheckDate = DateTime.Now.AddYears(-1);
			this.DelayVersionNotificationTill = DateTime.Now.AddYears(-1);
			// JArray.ToString produces the same JSON text that the IncreaseConfig setter writes,
			// so the getter reads this default through its JSON path.
			String history = new JArray(new [] { 
				BuilderResolver.IncreaseConfig(2681), 
				BuilderResolver.IncreaseConfig(2720), 
				BuilderResolver.IncreaseConfig(2749), 
				BuilderResolver.IncreaseConfig(2780), 
				BuilderResolver.IncreaseConfig(2809), 
				BuilderResolver.IncreaseConfig(2848), 
				BuilderResolver.IncreaseConfig(2887)
			}).ToString();
			this.TargetHistory = history;
		}

		[SerializableSetting]
		public String TargetHistory { get; set; }

		[SerializableSetting("false")]
		public Boolean DebugMode { get; set; }

		[SerializableSetting("")]
		public String SupportTicketEmail { get; set; }

		[SerializableSetting("")]
		public String SupportTicketName { get; set; }

		[SerializableSetting("true")]
		public Boolean SupportTicketSendImage { get; set; }

		[SerializableSetting("")]
		public string LastCheckedVersionNumber { get; set; }

		[SerializableSetting]
		public DateTime LastVersionCheckDate { get; set; }

		[SerializableSetting("0")]
		public NotifyVersionMethod NotifyVersionMethod { get; set; }

		[SerializableSetting]
		public DateTime DelayVersionNotificationTill { get; set; }

		[SerializableSetting("")]
		public string LastVersioncheckResults { get; set; }

		[SerializableSetting("")]
		public String ShareHistory { get; set; }

		/// <summary>
		/// Address that shared sessions are posted to; empty means sharing is not set up.
		/// </summary>
		[SerializableSetting("")]
		public String ShareUrl { get; set; }

		/// <summary>
		/// Gets or sets the target history.
		/// </summary>
		public List<string> IncreaseConfig
		{
			get
			{
				List<String> targets;
				try
				{
					// TargetHistory normally holds a JSON string array such as ["a","b"], which
					// deserializes directly.
					targets = JsonConvert.DeserializeObject<List<string>>(this.TargetHistory);
				}
				catch
				{
					// If the JSON cannot be parsed, the text is treated as a comma-separated list,
					// so "a,b" gives ["a","b"] and empty entries between commas are kept. The
					// array returned by DockingPaneInfo.IncreaseConfig(1) has its first element
					// overwritten with a comma before the split.
					String history = this.TargetHistory;
					Char[] separators = global::IxdaRex.DockingPaneInfo.IncreaseConfig(1);
					separators[0] = ',';
					targets = new List<string>(history.Split(separators));
				}
				return targets;
			}
			set
			{
				// Storing the list as a JSON array means the next get takes the JSON path rather
				// than the comma fallback.
				this.TargetHistory = new JArray(value).ToString();
			}
		}
	}
}
