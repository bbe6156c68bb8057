/*
 * Stores a byte blob in a file under clientAssetUrl, named from captionHandle and a digest of a
 * key derived from nsBaseUrl. Reading returns null when the file is absent or any read error
 * occurs. Writing then stamps the file's creation and modification times with a date computed from
 * the license.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

using AppKit;
using Foundation;

using Seldevel.Licensing;

namespace IxdaRex
{
	public sealed class PluginDesigner : EditorProvider
	{
		public PluginDesigner(string clientAssetUrl, string nsBaseUrl, Func<ILicense> licenseFunc)
		{
			captionHandle = String.Empty;
			this.licenseFunc = licenseFunc;

			this.clientAssetUrl = clientAssetUrl;
			// The key and its digest are computed once and fixed for the instance.
			EncryptionKey = SelectionInfo.IncreaseConfig(nsBaseUrl);
			this.keyDigest = SelectionInfo.IncreaseConfig(EncryptionKey);
		}

		public string EncryptionKey
		{
			get; private set;
		}

		public string captionHandle;
		private Func<ILicense> licenseFunc;
		private string clientAssetUrl;
		private string keyDigest;

		public string CopyResource
		{
			get
			{
				// Recomputed on each access, so changing captionHandle switches the file used.
				return Path.Combine(clientAssetUrl, ConfigSet.IncreaseConfig(captionHandle, keyDigest));
			}
		}

		public byte[] IncreaseConfig()
		{

			try
			{
				if (!File.Exists(CopyResource))
				{
					return null;
				}

				return File.ReadAllBytes(CopyResource);
			}

			catch (Exception)
			{
				return null;
			}
		}

		public void RebuildControl(byte[] memory)
		{

			// A missing directory silently skips the write. Write errors, unlike read errors, are
			// not caught.
			if (!System.IO.Directory.Exists(Path.GetDirectoryName(CopyResource)))
			{
				return;
			}

			File.WriteAllBytes(CopyResource, memory);

			// Reads the first four UTF-8 bytes of the digest in machine byte order, modulo 200000
			// minutes. For example, bytes 10 00 00 00 give 16, an offset of 16 minutes. The digest
			// must have at least four bytes.
			UInt32 value = BitConverter.ToUInt32(System.Text.Encoding.UTF8.GetBytes(keyDigest), 0) % 200000;
			TimeSpan timeSpan = TimeSpan.FromMinutes(value);

			var license = this.licenseFunc();
			DateTime trialStarted = DateTime.UtcNow;

			// A set trial date replaces the current time. For example, trial date T with offset 16
			// yields T + 60 days + 16 minutes.
			if (license.TrialExpirationDate > DateTime.MinValue)
			{
				trialStarted = license.TrialExpirationDate;
			}

			DateTime timestamp = trialStarted + TimeSpan.FromDays(60) + timeSpan;
			File.SetCreationTimeUtc(CopyResource, timestamp);
			File.SetLastWriteTimeUtc(CopyResource, timestamp);
		}
	}
}
