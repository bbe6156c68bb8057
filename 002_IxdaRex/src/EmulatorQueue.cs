/*
 * Casts an object to ControlSettings; other types throw InvalidCastException.
 */
namespace IxdaRex
{
    sealed class EmulatorQueue
    {
        static internal ControlSettings ReplaceRegistry (object o)
        {
            return (ControlSettings) o;
        }
    }
}
