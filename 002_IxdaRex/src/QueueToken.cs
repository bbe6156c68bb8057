/*
 * Holds one shared AssistantHelper reference, null until some code assigns it.
 */
namespace IxdaRex {
    internal sealed class QueueToken {
        internal static AssistantHelper addressHandle;
    }
}
