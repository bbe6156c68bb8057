/*
 * Holds one shared ExceptionBundle reference, null until some code assigns it.
 */
using Seldevel.ExceptionManagement;

namespace IxdaRex
{
    internal sealed class ToolboxDictionary
    {
        internal static ExceptionBundle addressHandle;
    }
}
