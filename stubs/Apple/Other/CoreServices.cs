// Stand-in for Apple's CoreServices launch services (LaunchServices, LSRoles) as Xamarin.Mac
// binds them (host; draws nothing). There is no application registry here: no handler is known
// and none is recorded.
using System;

namespace CoreServices
{
	[Flags]
	public enum LSRoles : uint
	{
		All = 0xFFFFFFFF,
	}

	public static class LaunchServices
	{
		public static string GetDefaultRoleHandlerForContentType (string contentType, LSRoles roles) => null;

		public static void SetDefaultRoleHandlerForContentType (string contentType, string handlerBundleId, LSRoles roles) { }
	}
}
