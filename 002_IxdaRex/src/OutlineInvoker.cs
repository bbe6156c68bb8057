
/*
 * Casts an object to DiskList; a wrong runtime type throws InvalidCastException.
 */
namespace IxdaRex
{
    internal sealed class OutlineInvoker
    {
        internal static DiskList IncreaseConfig(object value)
        {
            return (DiskList)value;
        }
    }
}
