/*
 * Callback signature that takes a host and a collector ID string and returns a bool.
 */
using Seldevel.Model;

namespace IxdaRex {
	public delegate bool MethodDesigner( IHost host, string collectorID );
}
