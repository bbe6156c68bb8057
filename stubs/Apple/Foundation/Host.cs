// Stand-in for Apple's Foundation framework (host; draws nothing): the bundle, the process, the
// file system, search paths, user defaults and tasks, answered with this machine's real paths,
// files and processes. The Library folders are under the user's home: ~/Library for the user
// domain and ~/Library/Local for the local (machine) domain.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Mono.Unix;
using Mono.Unix.Native;

namespace Foundation
{
	// The bundle is the folder of the program's executable, holding its resources too.
	public class NSBundle : NSObject
	{
		NSBundle () { }

		public static NSBundle MainBundle { get; } = new NSBundle ();

		public string ExecutablePath => (Assembly.GetEntryAssembly () ?? typeof (NSBundle).Assembly).Location;

		public string BundlePath => Path.GetDirectoryName (ExecutablePath);

		public string ResourcePath => BundlePath;

		public NSUrl ResourceUrl => NSUrl.FromFilename (ResourcePath + Path.DirectorySeparatorChar);

		// There is no Info.plist beside the program: no bundle identifier and no info keys.
		public string BundleIdentifier => null;

		public NSDictionary InfoDictionary { get; } = new NSDictionary ();

		// No strings table is present, so the value (else the key) is the localized string.
		public string LocalizedString (string key, string value, string table) => string.IsNullOrEmpty (value) ? key : value;

		// The resource file's path when it exists, else null.
		public string PathForResource (string name, string ofType, string subpath)
		{
			var file = string.IsNullOrEmpty (ofType) ? name : name + "." + ofType;
			var path = Path.Combine (ResourcePath, subpath ?? string.Empty, file);
			return File.Exists (path) ? path : null;
		}

		public NSUrl GetUrlForResource (string name, string fileExtension, string subdirectory)
		{
			var path = PathForResource (name, fileExtension, subdirectory);
			return path == null ? null : NSUrl.FromFilename (path);
		}
	}

	public class NSProcessInfo : NSObject
	{
		readonly HashSet<NSObject> activities = new HashSet<NSObject> ();

		NSProcessInfo () { }

		public static NSProcessInfo ProcessInfo { get; } = new NSProcessInfo ();

		// The executable first, then the arguments.
		public string [] Arguments => Environment.GetCommandLineArgs ();

		public int ProcessIdentifier => Process.GetCurrentProcess ().Id;

		public string OperatingSystemVersionString => Environment.OSVersion.VersionString;

		// Activities only tell the host's power management, which is absent; they are held until ended.
		public NSObject BeginActivity (NSActivityOptions options, string reason)
		{
			var activity = new NSObject ();
			lock (activities)
				activities.Add (activity);
			return activity;
		}

		public void EndActivity (NSObject activity)
		{
			lock (activities)
				activities.Remove (activity);
		}
	}

	public enum NSSearchPathDirectory : ulong
	{
		LibraryDirectory = 5,
		CachesDirectory = 13,
		ApplicationSupportDirectory = 14,
	}

	[Flags]
	public enum NSSearchPathDomain : ulong
	{
		User = 1,
		Local = 2,
	}

	public static class NSSearchPath
	{
		static string Library (NSSearchPathDomain domain)
		{
			var home = Environment.GetFolderPath (Environment.SpecialFolder.UserProfile);
			var library = Path.Combine (home, "Library");
			return domain == NSSearchPathDomain.Local ? Path.Combine (library, "Local") : library;
		}

		public static string [] GetDirectories (NSSearchPathDirectory directory, NSSearchPathDomain domainMask, bool expandTilde)
		{
			var folder = directory == NSSearchPathDirectory.ApplicationSupportDirectory ? "Application Support"
				: directory == NSSearchPathDirectory.CachesDirectory ? "Caches" : string.Empty;
			return new [] { NSSearchPathDomain.User, NSSearchPathDomain.Local }
				.Where (d => (domainMask & d) != 0)
				.Select (d => Path.Combine (Library (d), folder).TrimEnd (Path.DirectorySeparatorChar))
				.ToArray ();
		}
	}

	public class NSFileAttributes
	{
		public short? PosixPermissions { get; set; }
	}

	public class NSFileManager : NSObject
	{
		NSFileManager () { }

		public static NSFileManager DefaultManager { get; } = new NSFileManager ();

		public bool FileExists (string path) => File.Exists (path) || Directory.Exists (path);

		public bool FileExists (string path, ref bool isDirectory)
		{
			isDirectory = Directory.Exists (path);
			return isDirectory || File.Exists (path);
		}

		public bool CreateDirectory (string path, bool createIntermediates, NSFileAttributes attributes)
		{
			try {
				if (!createIntermediates && !Directory.Exists (Path.GetDirectoryName (path)))
					return false;
				Directory.CreateDirectory (path);
			} catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) {
				return false;
			}
			return attributes == null || SetAttributes (attributes, path);
		}

		public bool CreateFile (string path, NSData data, NSFileAttributes attributes)
		{
			try {
				File.WriteAllBytes (path, data?.ToArray () ?? new byte [0]);
			} catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) {
				return false;
			}
			return attributes == null || SetAttributes (attributes, path);
		}

		// Null when the file cannot be read.
		public NSFileAttributes GetAttributes (string path)
		{
			if (Syscall.stat (path, out var stat) != 0)
				return null;
			return new NSFileAttributes { PosixPermissions = (short) ((uint) stat.st_mode & 0xFFF) };
		}

		public bool SetAttributes (NSFileAttributes attributes, string path)
		{
			if (attributes.PosixPermissions is short mode)
				return Syscall.chmod (path, (FilePermissions) (ushort) mode) == 0;
			return FileExists (path);
		}

		// The names in the folder, or null (with the error) when it cannot be read.
		public string [] GetDirectoryContent (string path, out NSError error)
			=> List (path, SearchOption.TopDirectoryOnly, out error);

		// The paths of everything under the folder, relative to it.
		public string [] GetDirectoryContentRecursive (string path, out NSError error)
			=> List (path, SearchOption.AllDirectories, out error);

		static string [] List (string path, SearchOption option, out NSError error)
		{
			error = null;
			try {
				var root = path.TrimEnd (Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
				return Directory.GetFileSystemEntries (path, "*", option).Select (p => p.Substring (root.Length)).ToArray ();
			} catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException) {
				error = new NSError (ex);
				return null;
			}
		}
	}

	// Kept in ~/Library/Preferences, one "key<TAB>value" line each, written by Synchronize.
	public class NSUserDefaults : NSObject
	{
		readonly Dictionary<string, string> values = new Dictionary<string, string> ();
		readonly string file;

		NSUserDefaults ()
		{
			var name = (Assembly.GetEntryAssembly () ?? typeof (NSUserDefaults).Assembly).GetName ().Name;
			file = Path.Combine (NSSearchPath.GetDirectories (NSSearchPathDirectory.LibraryDirectory, NSSearchPathDomain.User, true) [0], "Preferences", name + ".defaults");
			if (File.Exists (file))
				foreach (var line in File.ReadAllLines (file)) {
					var tab = line.IndexOf ('\t');
					if (tab > 0)
						values [line.Substring (0, tab)] = line.Substring (tab + 1);
				}
		}

		public static NSUserDefaults StandardUserDefaults { get; } = new NSUserDefaults ();

		public string StringForKey (string defaultName)
		{
			lock (values)
				return values.TryGetValue (defaultName, out var value) ? value : null;
		}

		public void SetString (string value, string defaultName)
		{
			lock (values)
				values [defaultName] = value;
		}

		public void SetBool (bool value, string defaultName) => SetString (value ? "1" : "0", defaultName);

		public bool BoolForKey (string defaultName) => StringForKey (defaultName) == "1";

		public bool Synchronize ()
		{
			try {
				Directory.CreateDirectory (Path.GetDirectoryName (file));
				lock (values)
					File.WriteAllLines (file, values.Select (p => p.Key + "\t" + p.Value));
				return true;
			} catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) {
				return false;
			}
		}
	}

	public class NSFileHandle : NSObject, IDisposable
	{
		internal NSFileHandle (int fileDescriptor) { FileDescriptor = fileDescriptor; }

		public static NSFileHandle FromStandardOutput () => new NSFileHandle (1);

		public int FileDescriptor { get; }

		internal Stream Open () => new UnixStream (FileDescriptor, false);

		public NSData ReadDataToEndOfFile ()
		{
			using (var stream = Open ())
				return NSData.FromStream (stream);
		}

		// Waits for some data; empty at the end of the file.
		public NSData AvailableData ()
		{
			var buffer = new byte [65536];
			using (var stream = Open ()) {
				var read = stream.Read (buffer, 0, buffer.Length);
				return NSData.FromArray (buffer.Take (read).ToArray ());
			}
		}

		int closed;

		internal void Close ()
		{
			if (Interlocked.Exchange (ref closed, 1) == 0)
				Syscall.close (FileDescriptor);
		}
	}

	// A real pipe of the operating system.
	public class NSPipe : NSObject
	{
		public NSPipe ()
		{
			var fds = new int [2];
			if (Syscall.pipe (fds) != 0)
				throw new IOException ("pipe failed: " + Stdlib.GetLastError ());
			ReadHandle = new NSFileHandle (fds [0]);
			WriteHandle = new NSFileHandle (fds [1]);
		}

		public NSFileHandle ReadHandle { get; }

		public NSFileHandle WriteHandle { get; }

		protected override void Dispose (bool disposing)
		{
			ReadHandle.Close ();
			WriteHandle.Close ();
		}
	}

	public class NSTask : NSObject
	{
		Process process;

		public string LaunchPath { get; set; }

		public string [] Arguments { get; set; } = new string [0];

		// An NSPipe: the task's output goes into it, and its write end closes when the task's output ends.
		public NSObject StandardOutput { get; set; }

		public static NSTask LaunchFromPath (string path, string [] arguments)
		{
			var task = new NSTask { LaunchPath = path, Arguments = arguments };
			task.Launch ();
			return task;
		}

		public void Launch ()
		{
			var info = new ProcessStartInfo (LaunchPath, string.Join (" ", Arguments.Select (Quote))) {
				UseShellExecute = false,
				RedirectStandardOutput = StandardOutput is NSPipe,
			};
			process = Process.Start (info);
			if (StandardOutput is NSPipe pipe)
				new Thread (() => {
					using (var target = pipe.WriteHandle.Open ())
						process.StandardOutput.BaseStream.CopyTo (target);
					pipe.WriteHandle.Close ();
				}) { IsBackground = true }.Start ();
		}

		static string Quote (string argument)
			=> argument.Length > 0 && argument.All (c => !char.IsWhiteSpace (c) && c != '"' && c != '\\' && c != '\'')
				? argument : "\"" + argument.Replace ("\\", "\\\\").Replace ("\"", "\\\"") + "\"";

		public void WaitUntilExit () => process.WaitForExit ();

		public int TerminationStatus => process.ExitCode;
	}
}
