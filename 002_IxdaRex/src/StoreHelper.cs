/*
 * Holds one customer's license and settings data and converts it to and from three text forms: a
 * colon-joined email and customer pair, Base64-encoded key-value lines for email settings, and
 * plain key-value lines for database storage. The license key is one string: a request wrapped in
 * begin and end markers, followed by response text. SetLicenseDetails builds that string and the
 * two Decode methods cut it apart. Readers get a key-value lookup from the string extension
 * Deserialize and write results straight into the public fields.
 */
using System;
using System.Data;
using System.Text;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NLog;
using Seldevel.Licensing;

namespace IxdaRex
{
	public sealed class StoreHelper : IEquatable<StoreHelper>
	{
		public string licenseKey;
		public string customer;
		public string emailAddress;
		public string organizationName;	
		public LicenseStatusMode licenseStatus;
		public MaintenanceReminderMode maintenanceMode;
		public DateTime? maintenanceExpiryDate;
		public string serializedBundle;
		
		public StoreHelper ()
		{
		}

		public void LoadSettings(string value)
		{
			string[] parts = value.Split(new []{ ':' },  StringSplitOptions.RemoveEmptyEntries);
			if(parts.Length >= 2)
			{
				customer = parts[1];
				emailAddress = parts[0];
			}
		}

		/// <summary>
		/// Writes email first and customer second, the order LoadSettings reads them back. A null
		/// field is written as an empty string.
		/// </summary>
		public string GetSettings()
		{
			return string.Format("{0}:{1}", emailAddress, customer);
		}

		/// <summary>
		/// True for any non-empty key; the key's content is not checked here.
		/// </summary>
		public bool IsLicenseKeyDefinedAndValid
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return !string.IsNullOrEmpty(licenseKey); }
		}

		/// <summary>
		/// Starts four characters after the index of the begin marker, uses the end marker's index
		/// minus four as the substring length, and then strips spaces. Throws if licenseKey is
		/// null. If neither marker is found, the length is -5 and Substring throws.
		/// </summary>
		public string DecodeLicenseKey()
		{
			int kOffset = licenseKey.IndexOf("-----BEGIN LICENSE KEY-----") + 4;
			int kNum = licenseKey.IndexOf("-----END LICENSE KEY-----") - 4;
			var normalized = licenseKey.Substring(kOffset, kNum).Replace(" ", string.Empty);
			return normalized;
		}

		/// <summary>
		/// Returns everything from four characters after the start of the end marker, with spaces
		/// removed. If the marker is missing, IndexOf gives -1 and the substring starts at index 3.
		/// </summary>
		public string DecodeFutureLicenseData()
		{
			int kOffset = licenseKey.IndexOf("-----END LICENSE KEY-----") + 4;
			var normalized = licenseKey.Substring(kOffset).Replace(" ", string.Empty);
			return normalized;
		}

		public void SetLicenseDetails(string offlineRequest, string offlineResponse)
		{
			// If either half is missing, no key is kept instead of a partial block (the default-key class exists nowhere).
			if (string.IsNullOrEmpty(offlineRequest) || string.IsNullOrEmpty(offlineResponse)) 
			{
				licenseKey = string.Empty;
				return;
			}

			// With request "ABC" and response "XYZ", the result is "-----BEGIN LICENSE
			// KEY-----ABC-----END LICENSE KEY-----XYZ", the layout the Decode methods slice.
			var licenseKeyBits = string.Format("-----BEGIN LICENSE KEY-----{0}-----END LICENSE KEY-----",  offlineRequest);

			licenseKey = string.Format("{0}{1}", licenseKeyBits, offlineResponse);
		}

		/// <summary>
		/// Expects Base64 of UTF-8 text. Null or empty input changes nothing, and text that is not
		/// valid Base64 makes Convert throw.
		/// </summary>
		public void DeserializeEmailSettings(string input)
		{
			if (string.IsNullOrEmpty(input))
			{
				return;
			}
			var bytes = Convert.FromBase64String(input);
			var str = Encoding.UTF8.GetString(bytes);
			var parts = str.Deserialize();

			parts.TryGetValue("cod_organization", out organizationName);

			string incomingCustomer;
			// When the incoming customer equals the current one, ignoring case and treating null
			// as empty, the method returns here. Status, mode and expiry then keep their old
			// values, but organizationName has already been replaced.
			if(parts.TryGetValue("cod_customer",out incomingCustomer))
			{
				if(string.Equals(customer ?? string.Empty, incomingCustomer ?? string.Empty, StringComparison.OrdinalIgnoreCase))
				{
					return;
				}
			}
			string status = string.Empty;
			if(parts.TryGetValue("status_licence_legacy",out status))
			{
				// On failure, Enum.TryParse writes the enum's default value, so an unreadable
				// status resets the field.
				Enum.TryParse (status, out licenseStatus);
			}
			status = string.Empty;
			if(parts.TryGetValue("maintenance_reminder_mode",out status))
			{
				Enum.TryParse (status, out maintenanceMode);
			}
			// Cleared first so a missing or unparseable date leaves null instead of the previous
			// date.
			maintenanceExpiryDate = null;
			status = string.Empty;
			if(parts.TryGetValue("cod_beneficiary_date_end",out status))
			{
				DateTime dte;
				if(DateTime.TryParse(status, out dte))
				{
					maintenanceExpiryDate = dte;
				}
			}
		}
		
		/// <summary>
		/// The first line holds a constant "1", and the date line is added only when a date is set.
		/// The text is UTF-8 encoded and then Base64 encoded, which DeserializeEmailSettings
		/// reverses. The date is written with culture-dependent ToString and read back with
		/// DateTime.TryParse.
		/// </summary>
		public string SerializeEmailSettings()
		{
			var sb = new StringBuilder();
			var j1 = sb.AppendLine(SerializationHelper.FormatPair(BuilderResolver.IncreaseConfig(102331), 1.ToString()));

			var j2 = sb.AppendLine(SerializationHelper.FormatPair(BuilderResolver.IncreaseConfig(102356), organizationName));

			var j3 = sb.AppendLine (SerializationHelper.FormatPair(BuilderResolver.IncreaseConfig(102369), licenseStatus.ToString()));
			
			var j4 = sb.AppendLine (SerializationHelper.FormatPair(BuilderResolver.IncreaseConfig(102398), maintenanceMode.ToString()));

			var j5 = sb.AppendLine (SerializationHelper.FormatPair(BuilderResolver.IncreaseConfig(102447), customer));

			if(maintenanceExpiryDate != null)
			{
				var j6 = sb.AppendLine (SerializationHelper.FormatPair(BuilderResolver.IncreaseConfig(102478), maintenanceExpiryDate.ToString()));

			}

			var bytes = System.Text.Encoding.UTF8.GetBytes(sb.ToString());
			var res = Convert.ToBase64String(bytes);
			return res;
		}
		
		public bool IsSettingsDefinedAndValid
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return !string.IsNullOrEmpty(customer); }
		}

		/// <summary>
		/// Copies only the four string fields, so the copy's status, mode, expiry date and
		/// serializedBundle keep their defaults.
		/// </summary>
		public StoreHelper Clone()
		{
			var clone = new StoreHelper(); 
			clone.licenseKey = this.licenseKey;
			clone.customer = this.customer;
			clone.emailAddress = this.emailAddress;
			clone.organizationName = this.organizationName;
			return clone;
		}

		/// <summary>
		/// Compares four strings ignoring case, plus licenseStatus. maintenanceMode and
		/// maintenanceExpiryDate do not affect equality.
		/// </summary>
		public bool Equals (StoreHelper other)
		{
			var a = string.Compare(other.licenseKey, this.licenseKey, StringComparison.OrdinalIgnoreCase) == 0;
			var b = string.Compare(other.customer, this.customer, StringComparison.OrdinalIgnoreCase) == 0;
			var c = other.licenseStatus == this.licenseStatus;
			var d = string.Compare(other.emailAddress, this.emailAddress, StringComparison.OrdinalIgnoreCase) == 0;
			var e = string.Compare(other.organizationName, this.organizationName, StringComparison.OrdinalIgnoreCase) == 0;
			var result = a && b && c && d && e;
			return result;
		}

		/// <summary>
		/// Returns plain text with no Base64 step. The key line is written only when licenseKey is
		/// not null, and a CRLF is added after the begin marker.
		/// </summary>
		public string SerializeToDatabase()
		{
			var sb = new StringBuilder();
			var j1 = sb.AppendLine( SerializationHelper.FormatPair(BuilderResolver.IncreaseConfig(102331), 1.ToString()));

			if(licenseKey != null)
				sb.AppendLine (SerializationHelper.FormatPair(BuilderResolver.IncreaseConfig(102527), licenseKey.Replace("-----BEGIN LICENSE KEY-----", "-----BEGIN LICENSE KEY-----\r\n")));

			var j2 = sb.AppendLine(SerializationHelper.FormatPair(BuilderResolver.IncreaseConfig(102559), customer));

			var j3 = sb.AppendLine (SerializationHelper.FormatPair(BuilderResolver.IncreaseConfig(102576), emailAddress));

			var j4 = sb.AppendLine (SerializationHelper.FormatPair(BuilderResolver.IncreaseConfig(102356), organizationName));

			sb.AppendLine (SerializationHelper.FormatPair(BuilderResolver.IncreaseConfig(102369), licenseStatus.ToString()));
			
			var j5 = sb.AppendLine (SerializationHelper.FormatPair(BuilderResolver.IncreaseConfig(102398), maintenanceMode.ToString()));

			if(maintenanceExpiryDate != null)
			{
				var j6 = sb.AppendLine (SerializationHelper.FormatPair(BuilderResolver.IncreaseConfig(102478), maintenanceExpiryDate.ToString()));

			}

			return sb.ToString();
		}

		public static StoreHelper DeserializeFromDatabase(string input)
		{
			DateTime? dt0 = null;
			var dict = input.Deserialize ();
			var settings = new StoreHelper ();
			if (dict.TryGetValue ("cod_licence", out settings.licenseKey)) {
				// Removing the CRLF added by SerializeToDatabase restores the single-line layout
				// that the Decode methods expect.
				settings.licenseKey = settings.licenseKey.Replace ("-----BEGIN LICENSE KEY-----\r\n", "-----BEGIN LICENSE KEY-----");
			}
			var hasName = dict.TryGetValue("cod_name", out settings.customer);
			var hasEmail =  dict.TryGetValue("cod_email", out settings.emailAddress);
		
			dict.TryGetValue ("cod_organization", out settings.organizationName);

			string status = string.Empty;
			if (dict.TryGetValue ("status_licence_legacy", out status)) {
				Enum.TryParse (status, out settings.licenseStatus);
			}
			status = string.Empty;
			if (dict.TryGetValue ("maintenance_reminder_mode", out status)) {
				Enum.TryParse (status, out settings.maintenanceMode);
			}
			
			// dt0 is always null, so the expiry date starts out empty and is set only by a
			// parseable stored date.
			settings.maintenanceExpiryDate = dt0;

			status = string.Empty;
			if (dict.TryGetValue ("cod_beneficiary_date_end", out status)) 
			{
				DateTime dateTime;
				if (DateTime.TryParse (status, out dateTime)) {
					settings.maintenanceExpiryDate = dateTime;
				}
			}

			return settings;
		}
	}

	public sealed class LicenseSettingsException : System.Exception
	{
		/// <summary>
		/// Wraps the given exception and takes its message from BuilderResolver.IncreaseConfig.
		/// </summary>
		public LicenseSettingsException(Exception innerException) : base(BuilderResolver.IncreaseConfig(102633),innerException)
		{
		}
	}
}
