/*
 * Saves and restores license data as files under the application data directory, and builds a list
 * of candidate license directories. ExitOptions builds the current license: it starts from the
 * backup file if one exists, may switch to a license found in the application bundle, then merges
 * in the server file and fills in missing fields. JoinNode writes the server and backup files,
 * plus a third file when the bundle holds a license. OrderXmlFile deletes the first two files but
 * leaves the third. The bundle license is rebuilt from the names of directory entries, not from
 * file contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Foundation;
using Seldevel.Licensing;

namespace IxdaRex
{
	public sealed class StreamLoader : PluginEditor
	{
		/// <summary>
		/// Each of these three paths is rebuilt on every read by joining
		/// ViewDesigner.AppDataDirectory with a name taken from ContextTree.
		/// </summary>
		public static string BuildDomain {
			get { return Path.Combine (ViewDesigner.AppDataDirectory, ContextTree.ReplaceRegistry (5310)); }
		}

		public static string RebuildDatabase {
			get { return Path.Combine (ViewDesigner.AppDataDirectory, ContextTree.ReplaceRegistry (5341)); }
		}

		public static string HideBookmark {
			get { return Path.Combine (ViewDesigner.AppDataDirectory, ContextTree.ReplaceRegistry (5370)); }
		}

		private List<TreeNodeContext> directories;

		public StreamLoader (Func<ILicense> aLicenseHandler)
		{
			// This must be assigned before SetupDirectories runs, because every
			// PartitionDictionary built there captures it.
			licenseHandler = aLicenseHandler;

			SetupDirectories ();
		}

		public IEnumerable<TreeNodeContext> ReplaceRegistry {
			get {
				return directories;
			}
		}

		private Func<ILicense> licenseHandler;

		/// <summary>
		/// Builds 5 bases × 2 suffixes = 10 PartitionDictionary entries, ordered base by base, then
		/// adds one PathScope per suffix, 12 entries in all.
		/// </summary>
		private void SetupDirectories ()
		{
			string[] baseDirs = AssemblyStack.ReplaceRegistry (5);
			//Local Application support
			baseDirs [0] = Environment.GetFolderPath (Environment.SpecialFolder.LocalApplicationData);
			//User Application Support
			baseDirs [1] = NSSearchPath.GetDirectories (NSSearchPathDirectory.ApplicationSupportDirectory, NSSearchPathDomain.User, true) [0];
			//User Caches
			baseDirs [2] = NSSearchPath.GetDirectories (NSSearchPathDirectory.CachesDirectory, NSSearchPathDomain.User, true) [0];
			//Local Caches
			baseDirs [3] = NSSearchPath.GetDirectories (NSSearchPathDirectory.CachesDirectory, NSSearchPathDomain.Local, true) [0];
			baseDirs [4] = ContextTree.ReplaceRegistry (5411);
			string[] dirSuffixes = AssemblyStack.ReplaceRegistry (2);
			dirSuffixes [0] = IconToken.ConnectToolbox ();
			dirSuffixes [1] = IconToken.ReduceProject ();

			directories = new List<TreeNodeContext> ();

			for (int baseDir = 0; baseDir < baseDirs.Length; baseDir++) {
				for (int dirSuffix = 0; dirSuffix < dirSuffixes.Length; dirSuffix++) {
					// The indexes are passed as text, so base 2 with suffix 1 uses dirSuffixes[1]
					// with "2" and "1".
					var subDir = FunctionService.ReplaceRegistry (dirSuffixes [dirSuffix], baseDir.ToString (),
						dirSuffix.ToString ());
					var licDir = new PartitionDictionary (baseDirs [baseDir], subDir, licenseHandler);
					// Only entries for the first suffix get containerCount set.
					if (dirSuffix == 0) {
						licDir.containerCount = ContextTree.ReplaceRegistry (5420);
					}
					directories.Add (licDir);
				}
			}

			foreach (var suffix in dirSuffixes) {
				var dir = new PathScope (suffix);
				directories.Add (dir);
			}
		}

		private string ReadAppSuppliedLicense ()
		{
			NSError fError;
			var appBundle = Path.Combine (NSBundle.MainBundle.BundlePath, ContextTree.ReplaceRegistry (5423));
			var files = NSFileManager.DefaultManager.GetDirectoryContent (appBundle, out fError);
			var firstDir = files.FirstOrDefault (f => f.StartsWith (ContextTree.ReplaceRegistry (5457), StringComparison.InvariantCulture));
			// When no entry matches, firstDir stays null, and the check below makes the method
			// return null.
			if (!string.IsNullOrEmpty (firstDir)) {
				firstDir = Path.Combine (appBundle, firstDir);
			}

			bool isDir = false;
			NSError fError2;
			string[] array;
			bool? any;
			// Goes on only if the path exists, is a directory and has at least one entry.
			if (firstDir != null && NSFileManager.DefaultManager.FileExists (firstDir, ref isDir) && isDir && (array = NSFileManager.DefaultManager.GetDirectoryContent (firstDir, out fError2)) != null && (any = array.Any ()).HasValue && any.Value) {
				//Found a directory
				//Now convert the directory entries, in order, into a hex string and drop the first entry.
				var fileChars = new HexText ();
				// Each entry name is a two-digit decimal order number followed by hex text. For
				// example, "0141", "0010" and "0242" sort to 00, 01, 02; 00 is skipped, which
				// leaves "41" and "42". int.Parse throws if the first two characters are not
				// digits.
				fileChars.Hex = ComponentSettings.ReplaceRegistry (array.Select (a => new {
					Num = int.Parse (a.Substring (0, 2)),
					Hex = a.Substring (2)
				}).OrderBy (a => a.Num).Skip (1).Select (a => a.Hex));

				// Reads the hex string two characters at a time, so "4142" gives offsets 0 and 2
				// and bytes 0x41 and 0x42. An odd length makes the last Substring throw.
				var bytes = Enumerable.Range (0, fileChars.Hex.Length).Where (a => a % 2 == 0).Select (x => fileChars.ByteAt (x)).ToArray ();

				var str = Encoding.UTF8.GetString (bytes);

				return str;
			}

			return null;
		}

		public void JoinNode (TreeNodeType aWebLicense)
		{
			//Write both the main license and the backup license
			File.WriteAllText (BuildDomain, aWebLicense.ReplaceRegistry ());
			File.WriteAllText (RebuildDatabase, aWebLicense.BuildDomain ());

			//If the license was supplied from an application supplied source, then carry that over.
			var supplied = ReadAppSuppliedLicense ();
			// The bundle is read again on every call, so this third file is written only while the
			// bundle still holds a license.
			if (supplied != null) {
				string mainSupplied = GroupScope.JoinNode (supplied);
				File.WriteAllText (StreamLoader.HideBookmark, mainSupplied);
			}
		}

		public TreeNodeType ExitOptions ()
		{
			//Setup defaults
			TreeNodeType diskLic = ConnectionDesigner.addressHandle;
			AssistantSettings backupLic = ProjectSettings.addressHandle;

			if (File.Exists (RebuildDatabase)) {
				//Get the backup license
				diskLic = TreeNodeType.eyy (File.ReadAllText (StreamLoader.RebuildDatabase));
				// The backup license is rebuilt from the bgq field of the parsed backup file.
				backupLic = AssistantSettings.ReplaceRegistry (diskLic.bgq, TextFileLayout.addressHandle, false);
			}

			//Fetch the application supplied license
			var appSuppliedLic = ReadAppSuppliedLicense ();
			if (appSuppliedLic != null) {
				var appLic = AssistantSettings.ReplaceRegistry (appSuppliedLic, TextFileLayout.addressHandle, false);

				//Now see if the backup placement object exists
				bool changesMade = false;
				string main = GroupScope.JoinNode (appSuppliedLic);
				string back = ActivatorScope.JoinNode (StreamLoader.HideBookmark);

				// Switches to the bundle license when there is no backup, or when
				// StubTable.ReplaceRegistry returns true for the two values. The license read from
				// disk is then replaced with an empty one.
				if (backupLic == null) {
					changesMade = true;
				} else if (StubTable.ReplaceRegistry (main, back)) {
					changesMade = true;
				}

				if (changesMade) {
					backupLic = appLic;
					diskLic = new TreeNodeType ();
				}
			}

			//If we have no old license, then create an empty one
			if (diskLic == null) {
				diskLic = new TreeNodeType ();
			}

			//If a license made by the server exists, then read it in.
			if (File.Exists (BuildDomain)) {
				// The server file is merged into whichever license object was chosen above.
				diskLic.ReplaceRegistry (File.ReadAllText (BuildDomain));
			}

			//Now carry over the backup license bundle
			diskLic.bgq = backupLic == null ? ContextCollection.addressHandle : backupLic.OriginalSerializedBundle;

			// optionsInitialized falls back in order: its own value, then the backup license's
			// value, then the current user name.
			if (String.IsNullOrEmpty (diskLic.optionsInitialized))
				diskLic.optionsInitialized = backupLic == null ? ContextCollection.addressHandle : backupLic.JoinNode (ContextTree.ReplaceRegistry (5440));

			if (String.IsNullOrEmpty (diskLic.optionsInitialized))
				diskLic.optionsInitialized = System.Environment.UserName;

			return diskLic;
		}

		public void OrderXmlFile ()
		{
			//Delete the server license
			if (File.Exists (BuildDomain)) {
				File.Delete (BuildDomain);
			}

			//Delete the backup license
			if (File.Exists (RebuildDatabase)) {
				File.Delete (RebuildDatabase);
			}

			//We leave the app-suppled license alone.
		}

		/// <summary>
		/// Holds hex text. ByteAt turns the two characters at an offset into one byte.
		/// </summary>
		private sealed class HexText
		{
			internal string Hex;

			internal byte ByteAt (int a)
			{
				return Convert.ToByte (Hex.Substring (a, 2), 16);
			}
		}
	}
}
