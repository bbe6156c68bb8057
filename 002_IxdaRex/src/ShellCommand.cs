/*
 * Starts a program with no shell and no window, with all three standard streams redirected. It
 * returns the standard output as text, either blocking or as a task.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
namespace IxdaRex {
	public static class ShellCommand {
		static System.Diagnostics.Process Start (string commandLine) {
			// An empty separator array splits on white space, and a limit of 2 keeps the rest of
			// the line whole as the argument string. The command line must contain at least one
			// non-space word, or split[0] throws.
			var split = commandLine.Split (new char[] { }, 2, StringSplitOptions.RemoveEmptyEntries);
			var fileName = split[0];
			var arguments = split.Length > 1 ? split[1] : string.Empty;
			var startInfo = new ProcessStartInfo (fileName, arguments);
			startInfo.UseShellExecute = false;
			startInfo.WindowStyle = ProcessWindowStyle.Hidden;
			startInfo.CreateNoWindow = true;
			startInfo.RedirectStandardError = true;
			startInfo.RedirectStandardInput = true;
			startInfo.RedirectStandardOutput = true;
			var process = new System.Diagnostics.Process ();
			process.StartInfo = startInfo;
			process.Start ();
			return process;
		}
		public static string Run (string commandLine) {
			var process = Start (commandLine);
			// Only standard output is read, and this call blocks until the process closes that
			// stream.
			return process.StandardOutput.ReadToEnd ();
		}
		public static Task<string> RunAsync (string commandLine) {
			var process = Start (commandLine);
			return process.StandardOutput.ReadToEndAsync ();
		}
	}
}
