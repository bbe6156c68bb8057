/*
 * Wraps an NSControl with two events typed by DatabaseSerializer over StreamList.
 */
using AppKit;

namespace IxdaRex
{
	public interface StreamList
	{
		event DatabaseSerializer<StreamList> IncreaseConfig;
		event DatabaseSerializer<StreamList> RebuildControl;

		NSControl NativeControl { get; }
	}
}
