/*
 * Declares a callback that receives an exception and a collector ID string.
 */
using System;

namespace IxdaRex
{
	public delegate void MenuTree( Exception exception, string collectorID );
}
