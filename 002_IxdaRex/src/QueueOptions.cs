/*
 * Holds version, platform, OS, build, target, time zone, time offset and save-time values. It
 * stores them in a binary stream as JSON inside a length-prefixed UTF-8 string written through
 * EmulatorInfo. Reading uses the same prefix format, so it must start at the position where
 * writing started.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace IxdaRex {
	public sealed class QueueOptions
	{
		public QueueOptions()
		{
			
		}
		/// <summary>
		/// The constructor does not apply this constant, so Version stays 0 until it is set or read
		/// from JSON.
		/// </summary>
		public const decimal filterAvailable = 1.00m;
		/// <summary>
		/// The JsonProperty names, not the C# property names, are the keys in the stored JSON, so
		/// changing one stops earlier saved data from filling that property.
		/// </summary>
		[JsonProperty("version")]
		public decimal Version
		{
			get
			{
				return version;
			}
			set
			{
				version = value;
			}
		}
		[JsonProperty("platform")]
		public LineDictionary Platform
		{
			get
			{
				return platform;
			}
			set
			{
				platform = value;
			}
		}
		[JsonProperty("os")]
		public string OS
		{
			get
			{
				return os;
			}
			set	
			{
				os = value;
			}
		}
		[JsonProperty("build")]
		public string Build
		{
			get
			{
				return build;
			}
			set
			{
				build = value;
			}
		}
		[JsonProperty("original_target")]
		public string OriginalTarget
		{
			get
			{
				return originalTarget;
			}
			set
			{
				originalTarget = value;
			}
		}
		[JsonProperty("target_ip")]
		public string TargetIP
		{
			get
			{
				return targetIp;
			}
			set
			{
				targetIp = value;
			}
		}
		[JsonProperty("target_name")]
		public string TargetName
		{
			get
			{
				return targetName;
			}
			set
			{
				targetName = value;
			}
		}

		[JsonProperty("time_zone")]
		public string TimeZone
		{
			get
			{
				return timeZone;
			}
			set {
				timeZone = value;
			}
		}

		[JsonProperty("time_offset")]
		public int TimeOffset {
			get
			{
				return timeOffset;
			}
			set
			{
				timeOffset = value;
			}
		}

		[JsonProperty("time_of_save")]
		public double TimeOfSave
		{
			get
			{
				return timeOfSave;
			}
			set
			{
				timeOfSave = value;
			}
		}


		#region I/O
		public static QueueOptions OrderAssistant(BinaryReader reader)
		{
			// Consumes the whole prefixed string, leaving the reader just past it.
			var json = EmulatorInfo.OrderAssistant(reader);
			var options = JsonConvert.DeserializeObject<QueueOptions>(json);
			return options;
		}

		public void OrderAssistant(BinaryWriter writer)
		{
			// Serializes every public property under its JsonProperty key.
			var json = JsonConvert.SerializeObject(this);
			EmulatorInfo.OrderAssistant(writer, json);
		}
		#endregion

		decimal version;
		LineDictionary platform;
		string os;
		string build;
		string originalTarget;
		string targetIp;
		string targetName;
		string timeZone;
		int timeOffset;
		double timeOfSave;
	}
}
