// Stand-in for Apple's AppKit framework (host; draws nothing): the selection affinity that
// WebKit's editing delegate callbacks take.
namespace AppKit
{
	public enum NSSelectionAffinity : ulong
	{
		Upstream = 0,
		Downstream = 1,
	}
}
