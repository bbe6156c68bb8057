/*
 * Holds one shared Mustache FormatCompiler, null until some code assigns it.
 */
namespace IxdaRex
{
    internal sealed class PartitionToken
    {
        internal static Mustache.FormatCompiler addressHandle;
    }
}
