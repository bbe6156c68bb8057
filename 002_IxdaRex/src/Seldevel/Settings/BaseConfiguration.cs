/*
 * Base for client and server configurations, with a Name, an ID and a SharedConfiguration. Shared
 * never yields null: the getter creates one lazily, and the setter swaps any value that is not a
 * SharedConfiguration, null included, for a new one.
 */
using Remoting;
using Seldevel.Common;
using Seldevel.Settings;

namespace Seldevel.Settings
{
	[ConstructClass( ConstructType.Client )]
	public class BaseConfiguration : SettingsBase, IBaseConfiguration
	{
		public BaseConfiguration()
		{
		}

		[Setting]
		public string Name { get; set; }

		[Setting]
		public string ID { get; set;  }

		public virtual ISharedSettings Shared
		{
			get 
			{ 
				return _shared = _shared ?? new SharedConfiguration(); 
			}
			set
			{ 
				_shared = value as SharedConfiguration;
				if ( _shared == null )
				{
					_shared = new SharedConfiguration();
				}
			}
		}

		protected SharedConfiguration _shared;
	}
}
