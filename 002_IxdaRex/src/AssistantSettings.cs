/*
 * Parses a licence bundle of key=value lines into typed properties and answers date-based
 * questions about it. FromBundle builds an instance and calls Parse, which fills a raw dictionary
 * from the outer lines. When both signature keys are present, Parse also decodes a base64 payload
 * into a second dictionary and checks its signature. It then loads the time offset and reads each
 * property from that decoded dictionary. The Is* properties compare stored dates with the current
 * UTC time through BitmapTree.ReplaceRegistry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Seldevel.Licensing;

namespace IxdaRex {
	public sealed class AssistantSettings {
		public AssistantSettings() {
			// Both dictionaries ignore key case, so GetValue, GetRawValue and SetRawValue match
			// keys case-insensitively.
			this.values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			this.rawValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		}

		public DateTime Expiration { get; private set; }

		public Version Version { get; private set; }

		public string BuildVersion { get; private set; }

		public string MachineSpecificID { get; private set; }

		public string[] Purchases { get; private set; }

		public bool ValidSignature { get; private set; }

		public DateTime RequestIssuedTime { get; private set; }

		public DateTime MaintenanceExpiration { get; private set; }

		public LicenseStatusMode Edition { get; private set; }

		public int LicenseCount { get; private set; }

		public bool KeyOK { get; private set; }

		public string LicenseKey { get; private set; }

		public string[] Groups { get; private set; }

		public string Email { get; private set; }

		public string[] Flags { get; private set; }

		public string Message { get; private set; }

		public string MaintenanceMessage { get; private set; }

		public Uri MaintenanceUrl { get; private set; }

		public string OriginalSerializedBundle { get; private set; }

		public DateTime? StopDate { get; private set; }

		public bool IsSubscription { get; private set; }

		public DateTime SubRenew { get; private set; }

		public DateTime SubTerm { get; private set; }

		public SubscriptionStatus SubscriptionStatus { get; private set; }

		public bool Overuse { get; private set; }

		public string OveruseMessage { get; private set; }

		public string OveruseOverride { get; private set; }

		public bool CanOveruseOverride { get; private set; }

		public string SessionID { get; private set; }

		public float? SessionTimeoutMinutes { get; private set; }

		public bool PrivacyMode { get; private set; }

		public bool FreshFromServer { get; private set; }

		public string SerializeValues() {
			// Only decoded payload entries are written, not raw ones; each is formatted from key,
			// a fixed separator and value, then all are joined in dictionary order. An empty
			// dictionary gives an empty string.
			string separator = ContextTree.ReplaceRegistry(1091);
			Dictionary<string, string> entries = this.values;
			return string.Join(separator, (from entry in entries
				select FunctionService.ReplaceRegistry(entry.Key, ContextTree.ReplaceRegistry(17713), entry.Value)).ToArray<string>());
		}

		public void ResetSessionID() {
			// Sets the same shared value that Parse uses for OveruseOverride when that key is
			// absent.
			this.SessionID = ContextCollection.addressHandle;
		}

		public string GetValue(string key) {
			string result;
			if (this.values.TryGetValue(key, out result)) {
				return result;
			}
			// A missing key gives an empty string rather than null, so callers cannot tell an
			// absent key from an empty value.
			return string.Empty;
		}

		public string GetRawValue(string key) {
			string result;
			if (this.rawValues.TryGetValue(key, out result)) {
				return result;
			}
			return string.Empty;
		}

		public void SetRawValue(string key, string value) {
			// Changes only the raw dictionary; the decoded values and parsed properties stay as
			// they are, and the next Parse clears this entry.
			this.rawValues[key] = value;
		}

		public bool IsStopDateReached {
			get {
				// False when no stop date was parsed.
				return this.StopDate != null && BitmapTree.ReplaceRegistry(this.StopDate.Value, DateTime.UtcNow);
			}
		}

		public bool IsSubscriptionTermReached {
			get {
				return BitmapTree.ReplaceRegistry(this.SubTerm, DateTime.UtcNow);
			}
		}

		public bool IsSubscriptionDue {
			get {
				// Active and Failed subscriptions are judged by SubTerm; any other status,
				// including the default, is judged by SubRenew.
				return (this.SubscriptionStatus == SubscriptionStatus.Active || this.SubscriptionStatus == SubscriptionStatus.Failed) ? BitmapTree.ReplaceRegistry(this.SubTerm, DateTime.UtcNow) : BitmapTree.ReplaceRegistry(this.SubRenew, DateTime.UtcNow);
			}
		}

		public bool IsExpired {
			get {
				return BitmapTree.ReplaceRegistry(this.Expiration, DateTime.UtcNow);
			}
		}

		public bool HasNoMaintenanceMessage {
			get {
				return string.IsNullOrEmpty(this.MaintenanceMessage);
			}
		}

		public bool IsMaintenanceExpiredAt(DateTime time) {
			// A time of Unspecified kind is treated as local by ToUniversalTime before the
			// comparison.
			if (time.Kind != DateTimeKind.Utc) {
				time = time.ToUniversalTime();
			}
			return BitmapTree.ReplaceRegistry(this.MaintenanceExpiration, time);
		}

		public void Parse(string bundle, string publicKey, bool fromServer) {
			this.OriginalSerializedBundle = bundle;
			// Two configured substrings are each replaced with a third string before splitting on
			// '\n'.
			string[] lines = bundle.Replace(ContextTree.ReplaceRegistry(55478), ContextTree.ReplaceRegistry(11526)).Replace(ContextTree.ReplaceRegistry(55483), ContextTree.ReplaceRegistry(11526)).Split(new char[] { '\n' });
			// Only the dictionaries are cleared. Properties whose keys are absent keep the values
			// from an earlier Parse on the same instance, except those with explicit else branches
			// below.
			this.rawValues.Clear();
			this.values.Clear();
			foreach (string line in lines) {
				// The split is at the first '=' only, so values may contain '='. Lines with no '='
				// are skipped, and a later duplicate key overwrites an earlier one.
				string[] parts = line.Split(new char[] { '=' }, 2);
				if (parts.Length == 2) {
					this.rawValues[parts[0]] = parts[1];
				}
			}
			// The decoded dictionary is filled only when both keys are present. It is filled
			// whatever the signature check returns; ValidSignature just records the outcome.
			// Invalid base64 throws FormatException.
			if (this.rawValues.ContainsKey(ContextTree.ReplaceRegistry(76883))) {
				if (this.rawValues.ContainsKey(ContextTree.ReplaceRegistry(76890))) {
					byte[] payload = Convert.FromBase64String(this.rawValues[ContextTree.ReplaceRegistry(76883)]);
					string payloadText = new UTF8Encoding().GetString(payload);
					byte[] signature = Convert.FromBase64String(this.rawValues[ContextTree.ReplaceRegistry(76890)]);
					this.ValidSignature = SolutionProvider.ReplaceRegistry(payload, signature, publicKey);
					string[] payloadLines = payloadText.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
					foreach (string payloadLine in payloadLines) {
						string[] entry = payloadLine.Split(new char[] { '=' }, 2);
						if (entry.Length >= 1) {
							// Add throws on a repeated key, including one differing only in case.
							// A line with no '=' stores its key with an empty value. Values are
							// trimmed; keys are not.
							this.values.Add(entry[0], (entry.Length <= 1) ? string.Empty : entry[1].Trim());
						}
					}
				}
			}
			// Must run before any ParseDate call below, because ParseDate applies the offset
			// loaded here.
			this.LoadTimeOffset(this.values);
			string value;
			if (this.values.TryGetValue(ContextTree.ReplaceRegistry(76897), out value)) {
				this.Expiration = this.ParseDate(value);
			} else if (fromServer) {
				// Without an expiry key, a server bundle gets a date twenty years ahead. Other
				// bundles keep the previous or default value.
				this.Expiration = DateTime.UtcNow.AddYears(20);
			}
			if (this.values.TryGetValue(ContextTree.ReplaceRegistry(76904), out value)) {
				this.BuildVersion = value;
				Version version = new Version(value);
				// Missing build or revision parts come back as -1 and are clamped to 0, so "1.2"
				// gives 1.2.0.0. A malformed string makes the Version constructor throw.
				this.Version = new Version(version.Major, version.Minor, (version.Revision <= 0) ? 0 : version.Revision, (version.Build <= 0) ? 0 : version.Build);
			}
			if (this.values.TryGetValue(ContextTree.ReplaceRegistry(76911), out value)) {
				this.MachineSpecificID = value;
			}
			if (this.values.TryGetValue(ContextTree.ReplaceRegistry(76918), out value)) {
				this.Purchases = value.Split(new char[] { ',' });
			}
			if (this.values.TryGetValue(ContextTree.ReplaceRegistry(76937), out value)) {
				this.RequestIssuedTime = this.ParseDate(value);
			}
			if (this.values.TryGetValue(ContextTree.ReplaceRegistry(76944), out value)) {
				this.MaintenanceExpiration = this.ParseDate(value);
			}
			if (this.values.TryGetValue(ContextTree.ReplaceRegistry(39849), out value)) {
				this.SessionID = value;
			}
			if (this.values.TryGetValue(ContextTree.ReplaceRegistry(76955), out value)) {
				float minutes = 0f;
				// float.TryParse uses the current culture; on failure SessionTimeoutMinutes stays
				// unset.
				if (float.TryParse(value, out minutes)) {
					this.SessionTimeoutMinutes = new float?(minutes);
				}
			}
			this.Edition = LicenseStatusMode.Unknown;
			if (this.values.TryGetValue(ContextTree.ReplaceRegistry(76970), out value)) {
				int edition = 0;
				if (int.TryParse(value, out edition)) {
					// Any integer is cast without a range check, so undefined enum values pass
					// through.
					this.Edition = (LicenseStatusMode)edition;
				}
			}
			if (this.values.TryGetValue(ContextTree.ReplaceRegistry(76985), out value)) {
				// Unlike the neighbouring numeric keys, int.Parse throws on a malformed count.
				this.LicenseCount = int.Parse(value);
			}
			if (this.values.TryGetValue(ContextTree.ReplaceRegistry(76992), out value)) {
				this.KeyOK = value.Equals(ContextTree.ReplaceRegistry(77003));
			}
			if (this.values.TryGetValue(ContextTree.ReplaceRegistry(77006), out value)) {
				this.LicenseKey = value;
			}
			if (this.values.TryGetValue(ContextTree.ReplaceRegistry(77013), out value)) {
				this.Groups = value.Split(new char[] { ',' });
			}
			if (this.values.TryGetValue(ContextTree.ReplaceRegistry(73716), out value)) {
				this.Email = value;
			}
			if (this.values.TryGetValue(ContextTree.ReplaceRegistry(77026), out value)) {
				this.Flags = value.Split(new char[] { ',' });
			} else {
				// Flags is never null after Parse, which the PrivacyMode check at the end relies
				// on.
				this.Flags = new string[0];
			}
			if (this.values.TryGetValue(ContextTree.ReplaceRegistry(77037), out value)) {
				this.Message = value.Replace(ContextTree.ReplaceRegistry(77044), Environment.NewLine).Replace(ContextTree.ReplaceRegistry(77049), string.Empty);
			}
			if (this.values.TryGetValue(ContextTree.ReplaceRegistry(77054), out value)) {
				// The maintenance message, maintenance URL and overuse message are base64-encoded
				// UTF-8. A bad URL makes the Uri constructor throw.
				this.MaintenanceMessage = new UTF8Encoding().GetString(Convert.FromBase64String(value));
			}
			if (this.values.TryGetValue(ContextTree.ReplaceRegistry(77071), out value)) {
				this.MaintenanceUrl = new Uri(new UTF8Encoding().GetString(Convert.FromBase64String(value)));
			}
			if (this.values.TryGetValue(ContextTree.ReplaceRegistry(77088), out value)) {
				this.StopDate = new DateTime?(this.ParseDate(value));
			}
			if (this.values.TryGetValue(ContextTree.ReplaceRegistry(77097), out value)) {
				this.Overuse = LineDesigner.ReplaceRegistry(value, ContextTree.ReplaceRegistry(77003));
			}
			if (this.values.TryGetValue(ContextTree.ReplaceRegistry(77112), out value)) {
				this.OveruseMessage = new UTF8Encoding().GetString(Convert.FromBase64String(value));
			}
			if (this.values.TryGetValue(ContextTree.ReplaceRegistry(77143), out value)) {
				this.OveruseOverride = value;
				// An override key that is present but empty still disables overriding.
				this.CanOveruseOverride = !string.IsNullOrEmpty(value);
			} else {
				this.OveruseOverride = ContextCollection.addressHandle;
				this.CanOveruseOverride = false;
			}
			if (this.values.TryGetValue(ContextTree.ReplaceRegistry(77176), out value)) {
				this.IsSubscription = value.Equals(ContextTree.ReplaceRegistry(77003));
			} else {
				this.IsSubscription = false;
			}
			// Subscription dates and status are read only for subscriptions; otherwise they keep
			// earlier values.
			if (this.IsSubscription) {
				if (this.values.TryGetValue(ContextTree.ReplaceRegistry(77187), out value)) {
					this.SubRenew = this.ParseDate(value);
				}
				if (this.values.TryGetValue(ContextTree.ReplaceRegistry(77204), out value)) {
					this.SubTerm = this.ParseDate(value);
				}
				// Terminated is the fallback when the status key is missing or matches none of the
				// three known texts.
				this.SubscriptionStatus = SubscriptionStatus.Terminated;
				if (this.values.TryGetValue(ContextTree.ReplaceRegistry(77219), out value)) {
					if (string.Equals(value, ContextTree.ReplaceRegistry(77238), StringComparison.OrdinalIgnoreCase)) {
						this.SubscriptionStatus = SubscriptionStatus.Active;
					} else if (string.Equals(value, ContextTree.ReplaceRegistry(77251), StringComparison.OrdinalIgnoreCase)) {
						this.SubscriptionStatus = SubscriptionStatus.Cancelled;
					} else if (string.Equals(value, ContextTree.ReplaceRegistry(77270), StringComparison.OrdinalIgnoreCase)) {
						this.SubscriptionStatus = SubscriptionStatus.Failed;
					}
				}
			}
			if (this.Flags.Contains(ContextTree.ReplaceRegistry(77283))) {
				// PrivacyMode is only ever set to true here, never reset to false on a later
				// Parse.
				this.PrivacyMode = true;
			}
		}

		public static AssistantSettings FromBundle(string bundle, string publicKey, bool fromServer = false) {
			if (bundle == null) {
				// A null bundle becomes empty, which yields no entries: Flags is empty, Edition is
				// Unknown, and a server bundle still gets the twenty-year expiry.
				bundle = string.Empty;
			}
			AssistantSettings assistantSettings = new AssistantSettings();
			assistantSettings.Parse(bundle, publicKey, fromServer);
			// Set after Parse so a reused instance cannot carry over a stale flag.
			assistantSettings.FreshFromServer = fromServer;
			return assistantSettings;
		}

		public void LoadTimeOffset(Dictionary<string, string> entries) {
			// Resets to zero first, so a missing or non-integer offset means no shift.
			this.timeOffset = TimeSpan.Zero;
			string text = string.Empty;
			if (entries.TryGetValue(ContextTree.ReplaceRegistry(77290), out text)) {
				int minutes = 0;
				if (int.TryParse(text, out minutes)) {
					this.timeOffset = TimeSpan.FromMinutes((double)minutes);
				}
			}
		}

		public DateTime ParseDate(string text) {
			// Uses a fixed format and the invariant culture, and throws FormatException on any
			// mismatch.
			DateTime dateTime = DateTime.ParseExact(text, ContextTree.ReplaceRegistry(77297), CultureInfo.InvariantCulture);
			dateTime = BuilderSerializer.ReplaceRegistry(dateTime, this.timeOffset);
			// The kind is relabelled as UTC without converting the ticks, so the stored clock time
			// is taken as UTC as it stands.
			return new DateTime(dateTime.Ticks, DateTimeKind.Utc);
		}

		private TimeSpan timeOffset;

		private Dictionary<string, string> values;

		private Dictionary<string, string> rawValues;
	}
}
