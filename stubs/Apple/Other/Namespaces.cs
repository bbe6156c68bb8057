// Stand-in for Apple's StoreKit and CoreVideo as Xamarin.Mac binds them (host; draws nothing).
// The program only names these namespaces in using directives; a marker type makes each exist.
namespace StoreKit
{
	static class Namespace { }
}

namespace CoreVideo
{
	static class Namespace { }
}
