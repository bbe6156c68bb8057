using System;
using System.IO;
using Seldevel.Licensing;

namespace IxdaRex
{
	public sealed class PartitionDictionary : TreeNodeContext
	{
		string applicationData;
		string trialRetainedValidationData;
		Func<ILicense> licenseRetriever;
		public string FileNamePrefix = String.Empty;

		public PartitionDictionary(string applicationData, string systemDataString, Func<ILicense> validatedLicense)
		{
			licenseRetriever = validatedLicense;

			this.applicationData = applicationData;
			// The key comes from the system data, and the file name comes from the key. Both stay
			// stable for the same input.
			EncryptionKey = PartitionOptions.CreateForPurpose (systemDataString);
			trialRetainedValidationData = PartitionOptions.CreateForPurpose (EncryptionKey);
		}

		public string EncryptionKey
		{
			get;
			private set;
		}

		public string DatabasePath
		{
			get
			{
				// The prefix is read on every access. Changing FileNamePrefix moves the file that
				// later reads and writes use.
				return Path.Combine (applicationData, FileNamePrefix + trialRetainedValidationData);
			}
		}

		public byte[] ReadTrialData()
		{
			try
			{
				// A missing or unreadable file yields an empty array, never an exception.
				if (!File.Exists (DatabasePath))
					return new byte[0];

				return File.ReadAllBytes (DatabasePath);
			}
			catch (Exception)
			{
				return new byte[0];
			}
		}

		public void WriteTrialData (byte[] data)
		{
			// Nothing is written when the directory is absent. Callers get no signal that the
			// write was skipped.
			if (System.IO.Directory.Exists (Path.GetDirectoryName (DatabasePath)))
			{
				File.WriteAllBytes (DatabasePath, data);

				// Hide the expiration date within the trial information file.  We really do not care about tampering; its
				// only purpose is to just hide the expiration a bit rather than display it in plain text within the file
				// itself.
				uint seed = BitConverter.ToUInt32(System.Text.Encoding.UTF8.GetBytes(trialRetainedValidationData), 0);
				var randomization = TimeSpan.FromMinutes(seed % 200000u);

				var license = licenseRetriever();

				DateTime startDate = DateTime.UtcNow;
				// An existing expiry is extended from that date. Without one, the 60 days count
				// from now.
				if (license.TrialExpirationDate != DateTime.MinValue)
					startDate = license.TrialExpirationDate;

				var trialExpirationDate = startDate.Add (TimeSpan.FromDays(60.0)).Add(randomization);
				// Both timestamps are set after the bytes are written, because writing the file
				// resets the last-write time.
				File.SetCreationTimeUtc(DatabasePath, trialExpirationDate);
				File.SetLastWriteTimeUtc(DatabasePath, trialExpirationDate);
			}
		}
	}
}
