/*
 * Holds one shared AssistantSettings reference, null until some code assigns it.
 */
namespace IxdaRex {
	internal sealed class ProjectSettings {
        internal static AssistantSettings addressHandle;
    }
}
