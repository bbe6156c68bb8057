/*
 * Contract for objects that are told the version and new phase when serialization moves between
 * phases.
 */
namespace Remoting
{
    public interface ISerializeProcessor
    {
        void SerializePhaseChange (int version, SerializePhase phase);
    }
}
