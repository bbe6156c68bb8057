using System;
using System.Threading.Tasks;
using Foundation;
using Security;
using Mono.Unix.Native;

namespace IxdaRex
{
	public static class ConfigService
	{
		public static PackageAttribute OrderAssistant()
		{
			//prepare authorization
			var auth = Authorization.Create (AuthorizationFlags.InteractionAllowed | AuthorizationFlags.ExtendRights | AuthorizationFlags.PreAuthorize);
			// Runs the helper as root; the user may be shown an authorization prompt.
			var status = (AuthorizationStatus)auth.ExecuteWithPrivileges (PluginSet.OrderAssistant(15930), AuthorizationFlags.Defaults, new [] { PluginSet.OrderAssistant(15949) });
			int stat_val;
			// Waits for a child process to end so the call returns only after the helper exits;
			// the exit status is not checked.
			int child_pid = Syscall.wait (out stat_val);

			return new PackageAttribute {
				Auth = auth,
				Status = status
			};
		}

		/// <summary>
		/// Runs the blocking launch and wait on the thread pool so the caller's thread stays free.
		/// </summary>
		public static async Task<PackageAttribute> err()
		{
			return await Task.Run<PackageAttribute> (OrderAssistant);
		}
	}
}
