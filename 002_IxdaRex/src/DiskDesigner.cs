/*
 * Pairs a value factory with a TaskCompletionSource and a worker thread. One method runs the
 * factory and settles the source. The other two abort the thread and mark the source canceled.
 */
using System;
using System.Threading.Tasks;

namespace IxdaRex
{
	public static class DiskDesigner
	{
		sealed class DirectoryCollection<A>
		{
			internal Func<A> urlHeader;
			internal TaskCompletionSource<A> completionSource;
			internal System.Threading.Thread workerThread;

			public DirectoryCollection()
			{
			}

			/// <summary>
			/// Any exception from the factory, including a null urlHeader, is caught and stored in
			/// the task, so callers awaiting it see the fault.
			/// </summary>
			internal void UncheckView()
			{
				try
				{
					A item = urlHeader();

					completionSource.TrySetResult( item );
				}
				catch ( Exception exception )
				{
					completionSource.TrySetException( exception );
				}
			}

			/// <summary>
			/// Every path settles the source through a TrySet call, so the first outcome sticks.
			/// Abort failures are swallowed so that cancellation is still recorded.
			/// </summary>
			internal void UncheckView( Task task )
			{
				try
				{
					workerThread.Abort();
				}
				catch
				{
				}

				completionSource.TrySetCanceled();
			}

			internal void RegisterFile()
			{
				try
				{
					workerThread.Abort();
				}
				catch
				{
				}

				completionSource.TrySetCanceled();
			}
		}
	}
}
