/*
 * ClientSettings subclass for Windows clients that adds no members or behaviour.
 */
namespace Seldevel.Settings
{
	public class WindowsClientSettings : ClientSettings
	{
		public WindowsClientSettings()
		{
		}
	}
}
