/*
 * Enum numbered explicitly from 1 to 6, so its default value 0 matches no member.
 */
using Seldevel.Alerts;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Settings;

namespace IxdaRex
{
	public enum PartitionSettings
	{
		History = 1,
		Annotations = 2,
		Resolution = 3,
		Alerts = 4,
		Events = 5,
		AggregateSamples = 6
	}
}
