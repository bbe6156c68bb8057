/*
 * Keeps one LayoutInfo in a static field, shared within the assembly.
 */
using Seldevel.Settings;

namespace IxdaRex {
	internal sealed class MethodSettings {
		internal static LayoutInfo addressHandle;
	}
}
