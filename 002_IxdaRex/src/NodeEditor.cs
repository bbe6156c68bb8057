/*
 * Casts an object to DirectoryList; a wrong runtime type throws InvalidCastException.
 */
namespace IxdaRex
{
    internal sealed class NodeEditor
    {
        internal static DirectoryList IncreaseConfig(object value)
        {
            return (DirectoryList)value;
        }
    }
}
