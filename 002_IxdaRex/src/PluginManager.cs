namespace IxdaRex
{
	/// <summary>
	/// Static slot for one LineDesigner; it stays null until assigned.
	/// </summary>
	internal sealed class PluginManager
	{
		internal static LineDesigner managerMap;
	}
}
