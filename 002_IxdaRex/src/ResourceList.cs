/*
 * One queued error report: the bundle, the window the alert attaches to, an optional completion
 * and an optional process to end.
 */
using System.Threading.Tasks;
using AppKit;
using Seldevel.ExceptionManagement;

namespace IxdaRex
{
	public sealed class ResourceList
	{
		public ExceptionBundle Bundle { get; set; }
		public NSWindow Window { get; set; }
		public TaskCompletionSource<bool> tcs { get; set; }
		public bool ShowAsWindowSheet { get; set; }
		public int? ProcessIdToClose { get; set; }
	}
}
