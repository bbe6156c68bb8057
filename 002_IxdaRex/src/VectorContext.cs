/*
 * Hands a file path to a lazily created AssistantQueue, or tells the user the file is missing.
 * Install may rebase the path under the resource root, always calls Prepare first, then passes an
 * existing file to the queue or shows a modal alert.
 */
using System;
using AppKit;
using Foundation;
using IxdaRex;
using IxdaRex.Mac;
using System.IO;

namespace IxdaRex
{
	public static class VectorContext
	{
		/// <summary>
		/// Lazy with its default thread-safe mode creates exactly one AssistantQueue, on the first
		/// Install or Prepare.
		/// </summary>
		private static Lazy<AssistantQueue> _installer = new Lazy<AssistantQueue> (CreateInstaller);

		public static void Install (string path)
		{
			// A relative path not found as given is retried under NetworkInvoker.ResourceRootPath.
			if (!File.Exists (path)) {
				path = Path.Combine (NetworkInvoker.ResourceRootPath, path);
			}

			Prepare ();


			// Checked again after Prepare because the path may now be the rebased one. A path
			// missing in both places leads to the alert.
			if (IsExistingFile (path)) {
				_installer.Value.IncreaseConfig (path);
			} else {
				ShowFileMissingAlert (path);
			}
		}



		public static void Prepare ()
		{
			_installer.Value.IncreaseConfig ();
		}

		private static bool IsExistingFile (string path)
		{
			return File.Exists (path);
		}

		private static void ShowFileMissingAlert (string path)
		{
			var message = string.Format (NSBundle.MainBundle.LocalizedString ("DialogingSelectedFileNotExistArgu", null, null), path);
			var alert = new NSAlert () {
				MessageText = NSBundle.MainBundle.LocalizedString ("DialogingSelectedFileNotExist", null, null),
				InformativeText = message
			};
			// RunModal blocks the calling thread until the user dismisses the alert.
			var response = alert.RunModal ();
		}

		private static AssistantQueue CreateInstaller ()
		{
			return new AssistantQueue ();
		}

	}
}
