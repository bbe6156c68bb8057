/*
 * Carries a function, its TaskCompletionSource and a thread. Run reports func's result or
 * exception to the task, and OnCancelled and Cancel abort the thread, ignoring any error, then
 * mark the task canceled.
 */
using System;
using System.Net.Configuration;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace IxdaRex
{
	public static class PcitureDesigner
	{
		sealed class PathResolver<T>
		{
			public Func<T> func;
			public TaskCompletionSource<T> completion;
			public Thread thread;
			public void Run()
			{try
					{var result = func();
						completion.TrySetResult(result);
						}
				catch (Exception ex)
				{completion.TrySetException(ex);
					}}

			public void OnCancelled(Task t) {
				try { thread.Abort(); } catch { }
				completion.TrySetCanceled(); }
			public void Cancel()
			{try
					{thread.Abort();
						}
				catch
				{}
				// TrySetCanceled returns false if Run has already completed the task, and the task
				// keeps its first outcome.
				var status = completion.TrySetCanceled();
				}
				}
	}
}
