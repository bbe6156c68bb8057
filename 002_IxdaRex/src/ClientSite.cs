using System;
using AppKit;
using Foundation;

namespace IxdaRex
{
	/// <summary>
	/// File dialog helper (wraps mac NSSavePanel)
	/// </summary>
	public sealed class ClientSite
	{
		/// <summary>
		/// Creates the save panel.
		/// </summary>
		/// <param name="allowedTypes">Allowed file extensions, matth case</param>
		/// <param name="title">Title.</param>
		/// <param name="fileName">Suggested file name.</param>
		public ClientSite(string[] allowedTypes, string title, string fileName)
		{
			this.savePanel = new NSSavePanel ();

			this.savePanel.AllowedFileTypes = allowedTypes;
			this.savePanel.AllowsOtherFileTypes = false;
			this.savePanel.Title = title;
			this.savePanel.NameFieldStringValue = fileName;
		}

		/// <summary>
		/// Begins the save panel, and returns the selected file
		/// </summary>
		/// <returns>The save panel.</returns>
		public async System.Threading.Tasks.Task<string> IncreaseConfig()
		{
			// RunModal must run on the main thread; the result is passed back through the
			// completion source so callers on any thread can await it.
			var completion = new System.Threading.Tasks.TaskCompletionSource<System.nint> ();
			((NSObject)ComponentEditor.Instance).InvokeOnMainThread (() => completion.TrySetResult (savePanel.RunModal ()));

			System.nint response = await completion.Task;
			// A response equal to that value is treated as cancel and surfaces as
			// OperationCanceledException, not as a null path.
			if (SolutionType.IncreaseConfig (response, Database.IncreaseConfig (0)))
				throw new OperationCanceledException ();

			// The path is read from the panel after it closes, so the same instance returns the
			// last chosen file.
			return savePanel.Url.Path;
		}

		NSSavePanel savePanel;
	}
}
