/*
 * Client configuration that keeps the given shared configuration, or a new one, and builds
 * DisplaySettings bound back to itself.
 */
namespace Seldevel.Settings
{
	public class ClientConfiguration : BaseConfiguration
	{
		public ClientConfiguration() : this( new SharedConfiguration() )
		{
		}

		public ClientConfiguration( SharedConfiguration shared )
		{
			_shared = shared;
			DisplaySettings = new DisplaySettings( this );
		}

		[Setting]
		public DisplaySettings DisplaySettings { get; set; }
	}
}
