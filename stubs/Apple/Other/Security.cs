// Stand-in for Apple's Security authorization (Authorization, AuthorizationFlags,
// AuthorizationStatus) as Xamarin.Mac binds it (host; draws nothing). There is no administrator
// authorization to be had here: running a tool with privileges is always denied.
using System;

namespace Security
{
	[Flags]
	public enum AuthorizationFlags
	{
		Defaults = 0,
		InteractionAllowed = 1 << 0,
		ExtendRights = 1 << 1,
		PreAuthorize = 1 << 4,
	}

	public enum AuthorizationStatus
	{
		Success = 0,
		Denied = -60005,
		Canceled = -60006,
	}

	public class Authorization
	{
		Authorization () { }

		public static Authorization Create (AuthorizationFlags flags) => new Authorization ();

		public int ExecuteWithPrivileges (string pathToTool, AuthorizationFlags flags, string [] args)
			=> (int) AuthorizationStatus.Denied;
	}
}
