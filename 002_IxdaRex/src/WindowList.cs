/*
 * Handler signature for target-host-changed arguments, returning nothing.
 */
using Seldevel.Controller;

namespace IxdaRex
{
	public delegate void WindowList( ITargetHostChangedArgs args );
}
