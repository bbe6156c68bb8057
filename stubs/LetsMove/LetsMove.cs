// Stand-in for the LetsMove library (moves a macOS app bundle to Applications): plain stand-in; here the "bundle" is the program's folder.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

public static class LetsMove {
	public enum MoveResult { Success, DidMoveAndWillRelaunch, NotMoved, Failed }

	public static bool OnlyUseLocalAppsIfPreviouslyInstalled { get; set; }

	public static bool UseBundleNameForDestination { get; set; }

	/// <summary>This host has no Applications folder to offer a move to, so nothing is moved.</summary>
	public static MoveResult MoveToApplicationsFolderIfNecessary() => MoveResult.NotMoved;

	/// <summary>
	/// Copies the program's folder to destination, replacing what is there. No rights can be
	/// raised here, so authorization and the three flags are not used.
	/// </summary>
	public static MoveResult ForceMove(string destination, object authorization, bool first, bool second, bool third) {
		try {
			string source = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
			if (Path.GetFullPath(destination).TrimEnd(Path.DirectorySeparatorChar) == source)
				return MoveResult.Success;
			if (Directory.Exists(destination))
				Directory.Delete(destination, true);
			foreach (string folder in Directory.GetDirectories(source, "*", SearchOption.AllDirectories))
				Directory.CreateDirectory(destination + folder.Substring(source.Length));
			Directory.CreateDirectory(destination);
			foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
				File.Copy(file, destination + file.Substring(source.Length));
			return MoveResult.Success;
		} catch (IOException) {
			return MoveResult.Failed;
		} catch (UnauthorizedAccessException) {
			return MoveResult.Failed;
		}
	}

	/// <summary>Moves path to the user's trash folder (~/.Trash).</summary>
	public static void DeleteOrTrash(string path) {
		string trash = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".Trash");
		Directory.CreateDirectory(trash);
		string target = Path.Combine(trash, Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar)) + " " + DateTime.Now.ToString("yyyyMMddHHmmss"));
		if (Directory.Exists(path))
			Directory.Move(path, target);
		else if (File.Exists(path))
			File.Move(path, target);
	}

	/// <summary>Starts this program again from the copy in path under the same runtime (mono); the caller then ends this instance.</summary>
	public static void Relaunch(string path) {
		string program = Path.Combine(path, Path.GetFileName(Assembly.GetEntryAssembly().Location));
		string runtime = Process.GetCurrentProcess().MainModule.FileName;
		Process.Start(runtime, "\"" + program + "\"");
	}
}
