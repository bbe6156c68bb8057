namespace IxdaRex
{
	/// <summary>
	/// The target-entry texts of ControlService (type prefixes, ping URI parts, parse errors),
	/// read from the program's hidden string table.
	/// </summary>
	internal static class SR
	{
		internal static string controlService_Type_IPv6 => BuilderResolver.IncreaseConfig(61285);
		internal static string controlService_Type_IP => BuilderResolver.IncreaseConfig(61296);
		internal static string controlService_Type_Ping6 => BuilderResolver.IncreaseConfig(46416);
		internal static string controlService_Type_Ping => BuilderResolver.IncreaseConfig(46425);
		internal static string pingtask_UriArgs_IPAddress => BuilderResolver.IncreaseConfig(61307);
		internal static string pingtask_UriArgs_Alias => BuilderResolver.IncreaseConfig(61312);
		internal static string pingtask_UriArgs_Hostname => BuilderResolver.IncreaseConfig(61323);
		internal static string pingtask_UriArgs_IPDirective => BuilderResolver.IncreaseConfig(61340);
		internal static string pingtask_UriDirective_IP6 => BuilderResolver.IncreaseConfig(61365);
		internal static string pingtask_UriDirective_IP => BuilderResolver.IncreaseConfig(61370);
		internal static string pingtask_UriFormat => BuilderResolver.IncreaseConfig(61375);
		internal static string pingtask_ParseException_Title => BuilderResolver.IncreaseConfig(61420);
		internal static string pingtask_ParseException_Message_HostEmpty => BuilderResolver.IncreaseConfig(61435);
		internal static string pingtask_ParseException_Message_HostInvalid => BuilderResolver.IncreaseConfig(61498);
		internal static string pingtask_ParseException_Message_IPAnyNone => BuilderResolver.IncreaseConfig(61581);
		internal static string pingtask_ParseException_Message_IPWithOption => BuilderResolver.IncreaseConfig(61650);
		internal static string pingtask_ParseException_Message_AliasWithHostname => BuilderResolver.IncreaseConfig(61814);
	}
}
