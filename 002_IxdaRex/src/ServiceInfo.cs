using System;
using System.IO;
using System.Threading.Tasks;

using Foundation;
using Security;

namespace IxdaRex
{
	/// <summary>
	/// The engine installed as a system daemon: a launchd job, labelled with the service's name, that
	/// runs this program with -ServiceMode. Installing, reinstalling and resetting it need
	/// administrator rights (DeviceList asks for them); the Services menu and the start use it.
	/// </summary>
	public static class ServiceInfo
	{
		const string DaemonsDirectory = "/Library/LaunchDaemons";

		static string Label => AppSettings.ServiceName ?? new AppService ().ToString ();

		static string PlistPath => Path.Combine (DaemonsDirectory, Label + ".plist");

		public static bool IsServiceInstalled => File.Exists (PlistPath);

		public static bool IsAppInGlobalDirectory => NSBundle.MainBundle.BundlePath.StartsWith ("/Applications/", StringComparison.Ordinal);

		/// <summary>Writes the job for the program where it now stands and loads it.</summary>
		public static Task<bool> InstallService (Authorization auth)
		{
			return Task.Run (() => {
				var temp = Path.GetTempFileName ();
				File.WriteAllText (temp, string.Format (
					"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\"><dict>" +
					"<key>Label</key><string>{0}</string>" +
					"<key>ProgramArguments</key><array><string>{1}</string><string>-ServiceMode</string></array>" +
					"<key>RunAtLoad</key><true/><key>KeepAlive</key><true/></dict></plist>\n",
					Label, NSBundle.MainBundle.ExecutablePath));
				try {
					// A job not loaded yet fails to unload; that is no failure of the install.
					Run (auth, "/bin/launchctl", "unload", PlistPath);
					return Run (auth, "/bin/cp", temp, PlistPath)
						&& Run (auth, "/bin/launchctl", "load", PlistPath);
				} finally {
					File.Delete (temp);
				}
			});
		}

		/// <summary>Stops and starts the installed job; asks for rights when none are given.</summary>
		public static async Task<bool> IncreaseConfig (Authorization auth)
		{
			auth = auth ?? await RequestAuth ();
			return await Task.Run (() => Run (auth, "/bin/launchctl", "unload", PlistPath)
				&& Run (auth, "/bin/launchctl", "load", PlistPath));
		}

		/// <summary>Installs (or reinstalls) the job after asking for rights; a refusal cancels.</summary>
		public static async Task<bool> IncreaseConfig (bool reset, bool interactive)
		{
			var auth = await RequestAuth ();
			var installed = await InstallService (auth);
			return installed && (!reset || await IncreaseConfig (auth));
		}

		/// <summary>Restarts the job so that the UI's connection to it is made anew.</summary>
		public static Task IncreaseConfig ()
		{
			return IncreaseConfig ((Authorization)null);
		}

		static async Task<Authorization> RequestAuth ()
		{
			var res = await DeviceList.dwd ();
			if (res.Status != AuthorizationStatus.Success)
				throw new OperationCanceledException ();
			return res.Auth;
		}

		static bool Run (Authorization auth, string tool, params string[] args)
		{
			return auth.ExecuteWithPrivileges (tool, AuthorizationFlags.Defaults, args) == (int)AuthorizationStatus.Success;
		}
	}
}
