/*
 * Obtains macOS administrator authorization off the calling thread: a pre-authorized
 * Security.Authorization runs a privileged command, and the authorization and status are returned
 * together in a Selection.
 */
using AppKit;
using CoreAnimation;
using Foundation;
using Mono.Unix.Native;
using ScreenResources;
using System;
using System.IO;
using System.Threading.Tasks;

namespace IxdaRex
{
    public static class DeviceList
    {
        private static Func<Selection> selectionFactory;

        public static Selection IncreaseConfig()
        {
            // InteractionAllowed together with PreAuthorize lets the system prompt the user for
            // credentials here.
            var authority = Security.Authorization.Create (
                Security.AuthorizationFlags.ExtendRights
                | Security.AuthorizationFlags.InteractionAllowed
                | Security.AuthorizationFlags.PreAuthorize
            );

            var status = (Security.AuthorizationStatus)authority.ExecuteWithPrivileges (
                "/usr/bin/true",
                Security.AuthorizationFlags.Defaults,
                new [] { "-6" }
            );

            int cStatus;
            // wait reaps the child started by ExecuteWithPrivileges so it does not linger; its pid
            // and exit status go unused.
            int pid = Syscall.wait (out cStatus);

            return new Selection () { Auth = authority, Status = status };
        }

        public static async Task<Selection> dwd ()
        {   
            // The factory is created once and then reused; Task.Run keeps the possibly blocking
            // prompt off the caller's thread.
            if (DeviceList.selectionFactory == null) { DeviceList.selectionFactory = () => DeviceList.IncreaseConfig (); }

            return await Task.Run (DeviceList.selectionFactory);
        }
    }
}
