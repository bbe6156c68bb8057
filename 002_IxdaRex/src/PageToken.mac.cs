/*
 * Wraps a save panel limited to the given file types. It shows the panel modally on the main
 * thread and returns the chosen path. It throws OperationCanceledException when
 * ContextStack.ReplaceRegistry accepts the response.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using AppKit;
using Foundation;

namespace IxdaRex
{
	public sealed class PageToken
	{
		public PageToken(string[] allowedFileTypes, string title, string fileName)
		{
			this.savePanel = new NSSavePanel();
			savePanel.AllowedFileTypes = allowedFileTypes;
			savePanel.AllowsOtherFileTypes = false;
			savePanel.Title = title;
			savePanel.NameFieldStringValue = fileName;
		}

		public async Task<string> ReplaceRegistry()
		{
			var completion = new TaskCompletionSource<nint>();
			// The modal result comes back through a TaskCompletionSource, so the caller can await
			// it.
			ComponentEditor.Instance.InvokeOnMainThread(() => completion.TrySetResult(this.savePanel.RunModal()));

			var response = await completion.Task;

			if (ContextStack.ReplaceRegistry(response, NodeEventArgs.ReplaceRegistry(0)))
			{
				throw new OperationCanceledException();
			}

			return this.savePanel.Url.Path;
		}

		NSSavePanel savePanel;
	}
}
