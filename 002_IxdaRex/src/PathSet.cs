/*
 * Handler signature for next-trace-started event arguments, returning nothing.
 */
using Seldevel.Model;

namespace IxdaRex
{
	public delegate void PathSet( INextTraceStartedEventArgs args );
}
