/*
 * Data object for ITraceIntervalChangedArgs that pairs a collector ID string with a TimeSpan
 * interval.
 */
using Remoting;
using System;

namespace Seldevel.Controller
{
	[ConstructClass( ConstructType.All )]
	public class TraceIntervalChangedArgs : ITraceIntervalChangedArgs
	{
		public TraceIntervalChangedArgs()
		{
		}

		public string CollectorID { get; set; }

		public TimeSpan Interval { get; set; }
	}	
}
