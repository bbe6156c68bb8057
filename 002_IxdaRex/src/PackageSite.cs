/*
 * Handler signature for host alert-change arguments, returning nothing.
 */
using Seldevel.Controller;

namespace IxdaRex
{
	public delegate void PackageSite( IHostHasAlertChangedArgs args );
}
