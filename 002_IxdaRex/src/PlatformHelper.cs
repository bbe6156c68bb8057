/*
 * Detects a Unix-like OS platform, treating every other platform as Windows, and turns a path
 * holding one {SpecialFolder} token into an absolute path.
 */
using System;
using System.IO;
using System.Linq;

namespace IxdaRex {
	public static class PlatformHelper {

		/// <summary>
		/// Returns true if Mono is running on either the Unix or MacOS platforms
		/// </summary>
		public static bool IsUnix {
			get {
				switch (Environment.OSVersion.Platform) {
				case PlatformID.Unix:
				case PlatformID.MacOSX:
				case (PlatformID)128:
					return true;
				}
				return false;
			}
		}

		public static bool IsWindows {
			get { return !IsUnix; }
		}

		public static string ExpandPath (string path) {
			try {
				// Only the first '{' and first '}' count: "{ApplicationData}/logs" becomes that
				// folder's path plus "/logs", and any later token stays literal.
				if (path.Contains ('{')) {

					int open = path.IndexOf ('{');
					int close = path.IndexOf ('}');
					var folderName = path.Substring (open + 1, close - open - 1);
					path = path.Remove (open, close - open + 1);

					var folder = (Environment.SpecialFolder)Enum.Parse (typeof (Environment.SpecialFolder), folderName);
					var folderPath = Environment.GetFolderPath (folder);

					path = path.Insert (open, folderPath);
				}

				return Path.GetFullPath (path);
			} catch {
				return Environment.GetFolderPath (Environment.SpecialFolder.CommonApplicationData);
			}
		}
	}
}
