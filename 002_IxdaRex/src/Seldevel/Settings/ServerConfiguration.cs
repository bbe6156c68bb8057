/*
 * Server-side configuration that adds collector engine settings. It overrides Shared only to mark
 * it with Setting, and keeps the base's lazy creation and null replacement.
 */
using Remoting;
using Seldevel.Common;
using Seldevel.Controller;

namespace Seldevel.Settings
{
	[ConstructClass( ConstructType.Server )]
	public class ServerConfiguration : BaseConfiguration
	{
		public ServerConfiguration()
		{
			Engine = new CollectorSettings();
			_shared = new SharedConfiguration();
		}

		[Setting]
		public CollectorSettings Engine { get; set; }
	
		[Setting]
		public override ISharedSettings Shared
		{
			get { return base.Shared; }
			set { base.Shared = value; }
		}
    }
}
