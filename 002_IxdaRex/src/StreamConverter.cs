/*
 * Wraps one floating NSOpenPanel, reused for every request and limited to the allowed file types.
 * Both public methods set AllowsMultipleSelection on the shared panel before running it, then
 * return the chosen paths or throw OperationCanceledException when the panel ends with a zero
 * result.
 */
using System;
using AppKit;
using Foundation;
using System.Threading.Tasks;
using System.Linq;

namespace IxdaRex
{
	public sealed class StreamConverter
	{
		#region Private Fields

		private NSOpenPanel openPanel;
		private string[] allowedFileTypes;

		#endregion

		#region Constructors

		public StreamConverter(string[] allowedFileTypes, string title, bool canChooseDirectories = false, bool canChooseFiles = true, string directory = null)
		{
			this.allowedFileTypes = allowedFileTypes;
			this.openPanel = new NSOpenPanel();
			this.openPanel.CanChooseDirectories = canChooseDirectories;
			this.openPanel.CanChooseFiles = canChooseFiles;
			this.openPanel.FloatingPanel = true;
			this.openPanel.Title = title;
			if (directory != null)
			{
				this.openPanel.Directory = directory;
			}
		}

		#endregion

		#region Public Methods

		public async Task<string[]> IncreaseConfig()
		{
			this.openPanel.AllowsMultipleSelection = true;
			return await this.RebuildControl();
		}

		public async Task<string> dtd()
		{
			this.openPanel.AllowsMultipleSelection = false;
			// Only the first path is returned, since single selection is set just before.
			return (await this.RebuildControl())[0];
		}

		#endregion

		#region Private Methods

		async Task<string[]> RebuildControl()
		{
			var modalCompletion = new TaskCompletionSource<nint>();
			// The panel is run from the main thread through ComponentEditor.Instance, and the task
			// source carries its result back to the awaiting caller.
			ComponentEditor.Instance.InvokeOnMainThread(() =>
			{
				modalCompletion.TrySetResult(this.openPanel.RunModal(this.allowedFileTypes));
			});
			var modalResult = await modalCompletion.Task;
			if (modalResult == 0)
			{
				throw new OperationCanceledException();
			}
			else
			{
				return this.openPanel.Urls.Select((url) => url.Path).ToArray();
			}
		}
		#endregion
	}
}
