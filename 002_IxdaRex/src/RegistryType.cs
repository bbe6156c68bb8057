/*
 * Delegate carrying a row count, updated rows by int key, max latency and a zeroSamples flag.
 */
using System.Collections.Generic;
using Seldevel.Model;

namespace IxdaRex
{
	public delegate void RegistryType (int totalRowCount, Dictionary<int, ActionInfo> updatedRows, float maxRouteLatency, bool zeroSamples);
}
