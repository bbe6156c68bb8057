/*
 * Declares a callback that takes one ICollectorStatusEventArgs and returns nothing.
 */
namespace IxdaRex
{
	public delegate void NetworkEditor( Seldevel.Controller.ICollectorStatusEventArgs status );
}
