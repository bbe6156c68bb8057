/*
 * Settings shared by client and server configurations: a description and warning and critical
 * latency thresholds with attribute values 100 and 200. DisplaySettings reads and writes the
 * thresholds here.
 */
using Remoting;
using Seldevel.Common;

namespace Seldevel.Settings
{
	[ConstructClass( ConstructType.All )]
	public class SharedConfiguration : SettingsBase, ISharedSettings
	{
		public SharedConfiguration()
		{
		}

		[Setting]
		public string Description { get; set; }

		[Setting( 100, ProductOS.NotSpecified, true )]
		public int LatencyLevelWarn { get; set; }

		[Setting( 200, ProductOS.NotSpecified, true )]
		public int LatencyLevelCritical { get; set; }
	}
}
