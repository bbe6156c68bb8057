/*
 * Same read and write pair as the file store, but the blob is kept as a Base64 string in standard
 * user defaults under a key derived from nsBaseUrl. A missing entry reads as null.
 */
using System;
using System.Runtime.CompilerServices;

using AppKit;
using Foundation;

namespace IxdaRex
{
	public sealed class Resource : EditorProvider
	{
		public Resource(string nsBaseUrl)
		{
			EncryptionKey = SelectionInfo.IncreaseConfig(nsBaseUrl);
		}

		public byte[] IncreaseConfig()
		{
			string value = NSUserDefaults.StandardUserDefaults.StringForKey(EncryptionKey);

			if (value == null)
			{
				return null;
			}

			// A stored value that is not valid Base64 throws here; nothing catches it.
			return Convert.FromBase64String(value);
		}

		public void RebuildControl(byte[] memory)
		{
			string base64String = Convert.ToBase64String(memory);
			NSUserDefaults.StandardUserDefaults.SetString(base64String, EncryptionKey);
			// The result of Synchronize is not checked.
			bool synchronizeResult = NSUserDefaults.StandardUserDefaults.Synchronize();

		}

		public string EncryptionKey
		{
			get; private set;
		}
	}
}
