/*
 * Settings for a trace collector. Each property's default is declared in its Setting attribute,
 * for example a 2.5 s trace interval, 35 maximum hops, a 3 s timeout and a 56-byte packet size.
 * The packet generator settings exist in two forms: a live object built on demand and a JObject
 * that holds them for serialization. InitPacketGenSettings turns the JSON into the object,
 * OnSerializing writes the object back to the JSON, and CopyFrom transfers only the JSON and
 * discards the cached object. ToText renders the main values as readable lines.
 */
using MetaUI;
using Newtonsoft.Json.Linq;
using IxdaRex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.PacketGenerator;
using Seldevel.Settings;

namespace Seldevel.Controller
{
	
	[MetaSettingOption(MemberInclusion.OptOut)]
	public class CollectorSettings : SettingsBase
	{
		
		/// <summary>
		/// Only eight properties are assigned here; every other property is left unset by this
		/// constructor.
		/// </summary>
		public CollectorSettings(string pingTypeID, TimeSpan traceInterval, byte maxHops, int maxTraceCount, TimeSpan timeToRun, TimeSpan timeout, TimeSpan interHopDelay, string dataFolder, DateTime scheduleDatime, RepeatAt scheduleRepeat)
		{
			PingTypeID = pingTypeID;
			TraceInterval = traceInterval;
			MaxHops = maxHops;
			MaxTraceCount = maxTraceCount;
			TimeToRun = timeToRun;
			Timeout = timeout;
			InterHopDelay = interHopDelay;
			DataFolder = dataFolder;
		}
		
		public CollectorSettings()
		{
		}
		
		[Setting(null)]
		public string PingTypeID { get; set; }

		[Setting(typeof(TimeSpan), "00:05:00")]
		public TimeSpan AggregationBucketSize { get; set; }
		
		/// <summary>
		/// CanCopy = false pairs with CopyFrom, which takes this value from the source only on the
		/// first copy.
		/// </summary>
		[Setting(typeof(TimeSpan), "00:00:02.5", CanCopy = false)]
		public TimeSpan TraceInterval { get; set; }

		[Setting((byte)35, ProductOS.NotSpecified, true)]
		public byte MaxHops { get; set; }

		[Setting(0, ProductOS.NotSpecified, true)]
		public int MaxTraceCount { get; set; }

		[Setting(typeof(TimeSpan), "00:00:00")]
		public TimeSpan TimeToRun { get; set; }

		[Setting(typeof(TimeSpan), "00:00:03")]
		public TimeSpan Timeout { get; set; }
		
		[Setting(typeof(TimeSpan), "00:00:00")]
		public TimeSpan InterHopDelay { get; set; }

		[Setting(null)]
		public string DataFolder { get; set; }

		[Setting(56, ProductOS.NotSpecified, true)]
		public int PacketSize { get; set; }
		
		/// <summary>
		/// Built on first read from PacketGenSettingsJSON, and rebuilt after CopyFrom clears the
		/// cached object.
		/// </summary>
		public IPacketGeneratorSettings PacketGenSettings
		{
			get
			{
				if (_packetGenSettings == null)
				{
					InitPacketGenSettings();
				}
				return _packetGenSettings;
			}
			set
			{
				_packetGenSettings = value;
			}
		}
		
		private void InitPacketGenSettings()
		{
			PacketGenInfo pingType;
			// An empty or null PingTypeID selects the first entry in SymbolSettings.ctu and stores
			// its ID; otherwise the entry with an exactly equal ID is looked up, falling back to
			// the first entry if none matches.
			if (string.IsNullOrEmpty(PingTypeID))
			{
				pingType = SymbolSettings.ctu[0];
				PingTypeID = pingType.ID;
			} else {
			    pingType = SymbolSettings.ctu.FirstOrDefault((PacketGenInfo i) => (string.Equals(i.ID, this.PingTypeID)));
			}
			if (pingType == null)
			{
				pingType = SymbolSettings.ctu.First<PacketGenInfo>();
			}
			// A settings instance of the chosen generator type is created to supply the target
			// type and, when no JSON exists yet, the default values.
			IPacketGeneratorSettings packetGeneratorSettings = pingType.CreateSettings(pingType);
			if (PacketGenSettingsJSON == null)
			{
				PacketGenSettingsJSON = ((Seldevel.Settings.SettingsBase)packetGeneratorSettings).SerializeAsJObject();
			}
			// The JSON always wins: the object returned is deserialized from PacketGenSettingsJSON
			// into the generator's settings type, so stored values override the defaults.
			_packetGenSettings = (IPacketGeneratorSettings)Seldevel.Settings.SettingsBase.Deserialize(PacketGenSettingsJSON, packetGeneratorSettings.GetType());
		}
		
		[MetaSettingIgnore]
		[Setting(null)]
		public JObject PacketGenSettingsJSON { get; set; }
		
		[Setting(true, ProductOS.NotSpecified, true)]
		public bool AllowPacketFragmentation { get; set; }

		[Setting(null)]
		public byte TosDSCPHeaderByte { get; set; }

		[Setting(-1, ProductOS.NotSpecified, true)]
		public int StartingHop { get; set; }

		[Setting(null)]
		public bool UseNonThreadingNameLookups { get; set; }

		[Setting(100, ProductOS.NotSpecified, true)]
		public int MaxConcurrentRequests { get; set; }

		[Setting(AdvancedCargo.Default, ProductOS.NotSpecified, true)]
		public AdvancedCargo AdvCargo { get; set; }

		[Setting(null)]
		public string AdvCargoValue { get; set; }

		[Setting(null)]
		public string AdvCargoFilePath { get; set; }

		[MetaSettingIgnore]
		public byte[] GetCargoValue()
		{
			byte[] result;
			if (AdvCargo == AdvancedCargo.Default)
			{
				// Default cargo yields an empty array; AdvCargoValue and AdvCargoFilePath are not
				// read in this branch.
				result = Array.Empty<byte>();
			}
			else
			{
				// AdvCargoValue must be non-null here, because Encoding.GetBytes throws on a null
				// string.
				result = Encoding.UTF8.GetBytes(AdvCargoValue);
			}
			return result;
		}
		
		public string ConfigurationID { get; set; }

		public string[] ToText()
		{
            // The millisecond values use "N0", so 2.5 s prints as 2,500 under a culture that
            // groups with commas.
            List<string> ret = new List<string>
            {
                string.Format("Collector Settings - (ID: {0})", PingTypeID),
                string.Format("Ping Interval   : {0}",
                    TraceInterval.TotalMilliseconds.ToString("N0")),
                string.Format("Maximum Hops    : {0}", MaxHops),
                string.Format("Maximum Traces  : {0}",
                    MaxTraceCount.ToString("N0")),
                string.Format("Time Limit      : {0}", TimeToRun),
                string.Format("Timeout         : {0}",
                    Timeout.TotalMilliseconds.ToString("N0")),
                string.Format("Delay Time      : {0}",
                    InterHopDelay.TotalMilliseconds.ToString("N0")),
                string.Format("Data Folder     : {0}", DataFolder)
            };
            return ret.ToArray();
		}
		
		public override void OnSerializing()
		{
			// The live object is written back to the JSON so that later edits to it are saved; if
			// it was never built, the existing JSON is kept.
			if (_packetGenSettings != null)
			{
				PacketGenSettingsJSON = ((Seldevel.Settings.SettingsBase)_packetGenSettings).SerializeAsJObject();
			}
		}
		
		public override void CopyFrom(SettingsBase copyFrom)
		{
			var collectorSettings = (CollectorSettings)copyFrom;
			// The cached object is cleared so that the next PacketGenSettings read rebuilds it
			// from the newly assigned JSON.
			_packetGenSettings = null;
			if (collectorSettings.PacketGenSettingsJSON != null)
			{
				PacketGenSettingsJSON = JObject.FromObject(collectorSettings.PacketGenSettingsJSON);
			}
			else if (collectorSettings.PacketGenSettings != null)
			{
				// Reading the source's PacketGenSettings may build the source's settings object
				// lazily before it is serialized.
				PacketGenSettingsJSON = ((Seldevel.Settings.SettingsBase)collectorSettings.PacketGenSettings).SerializeAsJObject();
			}
			else
			{
				PacketGenSettingsJSON = new JObject();
			}
			base.CopyFrom(copyFrom);
			// The flag makes the first CopyFrom on this instance also take TraceInterval; later
			// copies leave it unchanged.
			if (_firstCopy)
			{
				TraceInterval = collectorSettings.TraceInterval;
				_firstCopy = false;
			}
		}

		
		private IPacketGeneratorSettings _packetGenSettings;

		
		private bool _firstCopy = true;
	}
}
