/*
 * Casts an object to DatabaseSerializer<Pciture>; another generic argument throws
 * InvalidCastException.
 */
namespace IxdaRex
{
    internal sealed class OptionsTable
    {
        internal static DatabaseSerializer<Pciture> IncreaseConfig(object value)
        {
            return (DatabaseSerializer<Pciture>)value;
        }
    }
}
