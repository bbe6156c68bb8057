/*
 * Data object for IConfigurationChangedArgs with settable strings for a collector ID and for a
 * configuration's ID and name.
 */
using Remoting;

namespace Seldevel.Controller
{
	[ConstructClass( ConstructType.All )]
	public class ConfigurationChangedArgs : IConfigurationChangedArgs
	{
		public ConfigurationChangedArgs()
		{
		}

		public string CollectorID { get; set; }

		public string ConfigurationID { get; set; }

		public string ConfigurationName { get; set; }
	}
}
