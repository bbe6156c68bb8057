namespace IxdaRex
{
	/// <summary>
	/// Static slot for one TargetItemChange; it stays null until assigned.
	/// </summary>
	internal sealed class PluginManager
	{
		internal static TargetItemChange managerMap;
	}
}
