/*
 * Mutable public fields holding a name, an EditorScope and a flag.
 */
namespace IxdaRex;

public sealed class DriveManager
{
	public string Name;

	public EditorScope Scope;

	public bool Flag;
}
