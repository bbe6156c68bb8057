/*
 * A SynchronizationContext that runs callbacks on the main thread. Post queues a callback without
 * waiting, and Send blocks until it has run. ClientSerializer.Execute installs this context.
 */
using System;
using System.Threading;
using Foundation;

namespace IxdaRex
{
	internal sealed class MenuScope : SynchronizationContext
	{
		public override SynchronizationContext CreateCopy ()
		{
			return new MenuScope ();
		}

		public override void Post (SendOrPostCallback d, Object state)
		{
			NSRunLoop.Main.BeginInvokeOnMainThread (() => {
				d (state);
			});
		}

		public override void Send (SendOrPostCallback d, Object state)
		{
			NSRunLoop.Main.InvokeOnMainThread (() => {
				d (state);
			});
		}
	}
}
