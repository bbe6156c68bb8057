/*
 * DisplaySettings subclass that only passes its owning configuration to the base constructor.
 */
namespace Seldevel.Settings
{
	public class WindowsDisplaySettings : DisplaySettings
	{
		public WindowsDisplaySettings( BaseConfiguration baseSettings ) : base( baseSettings )
		{
		}
	}
}
