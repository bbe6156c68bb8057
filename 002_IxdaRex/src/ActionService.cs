/*
 * Stores an integer distance and a float latency, and compares two instances. Distances must match
 * exactly, while the two latencies and the tolerance are handed to GroupLoader.IncreaseConfig.
 */
using System.Diagnostics;

namespace IxdaRex;

public sealed class ActionService
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int distance;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private float latency;

	public int Distance
	{
		get
		{
			return distance;
		}
		set
		{
			distance = value;
		}
	}

	public float Latency
	{
		get
		{
			return latency;
		}
		set
		{
			latency = value;
		}
	}

	public ActionService(int distance, float latency)
	{
		Distance = distance;
		Latency = latency;
	}

	public static bool IncreaseConfig(ActionService first, ActionService second, float tolerance)
	{
		// Two nulls compare as true. A single null, or unequal distances, returns false without
		// the latency check being reached.
		if (first == null)
		{
			if (second != null)
			{
				return false;
			}
			return true;
		}
		if (first != null && second != null)
		{
			if (first.Distance == second.Distance)
			{
				return GroupLoader.IncreaseConfig(first.Latency, second.Latency, tolerance);
			}
			return false;
		}
		return false;
	}
}
