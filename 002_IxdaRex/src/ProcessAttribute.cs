/*
 * Callback that receives a ConfigList, an ImageSerializer and a flag for newly persisted data.
 */
namespace IxdaRex
{
	public delegate void ProcessAttribute( ConfigList persist, ImageSerializer session, bool newlyPersisted );
}
