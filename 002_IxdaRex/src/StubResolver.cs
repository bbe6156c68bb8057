/*
 * Delegate for ITraceEventArgs; ICollector.TraceHopEvent and IHostEvents.TraceHop use it.
 */
using Seldevel.Controller;
using Seldevel.Model;

namespace IxdaRex
{
	public delegate void StubResolver (ITraceEventArgs args);
}
