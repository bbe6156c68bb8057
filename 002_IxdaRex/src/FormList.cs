using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace IxdaRex
{
    /// <summary>
    /// Resolves names and addresses by calling the C library's getaddrinfo and getnameinfo through
    /// P/Invoke.
    /// </summary>
    public sealed class FormList
    {
        private const int AF_UNSPEC = 0;
        private const int AF_INET = 2;
        /// <summary>
        /// On macOS, AF_INET6 is 30 and not Linux's 10.
        /// </summary>
        private const int AF_INET6 = 30;
        private const int SOCK_DGRAM = 2;
        private const int NI_NAMEREQD = 4;

        public static FormList Instance = new FormList();

        [DllImport("libc", SetLastError = true)]
        private static extern int getaddrinfo(string hostname, IntPtr servname, ref DeploymentTable hints, IntPtr res);

        /// <summary>
        /// Only the first result of getaddrinfo is read. The result has Address set only when
        /// Result is Success.
        /// </summary>
        public static ProcessFactory IncreaseConfig(string hostname, System.Net.Sockets.AddressFamily family)
        {
            // This buffer receives the addrinfo list pointer that getaddrinfo writes.
            var ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DeploymentTable)));

            DeploymentTable hints;
            hints = new DeploymentTable();
            hints.SocketType = SOCK_DGRAM;
            // Any family other than IPv4 or IPv6 asks for either family.
            hints.Family = family == System.Net.Sockets.AddressFamily.InterNetwork ? AF_INET : family == System.Net.Sockets.AddressFamily.InterNetworkV6 ? AF_INET6 : AF_UNSPEC;

            var retVal = getaddrinfo(hostname, IntPtr.Zero, ref hints, ptr);
            var result = new ProcessFactory
            {
                Result = (PluginLayout)retVal
            };

            // A nonzero return is cast into PluginLayout as it stands, so values not listed there
            // can appear.
            if (result.Result != PluginLayout.Success)
                return result;

            // Marshal the pointer
            var addrinfo_ptr = (IntPtr)Marshal.PtrToStructure(ptr, typeof(IntPtr));
            var res = (DeploymentTable)Marshal.PtrToStructure(addrinfo_ptr, typeof(DeploymentTable));

            ISocketAddress addr;
            // Only IPv4 and IPv6 answers are accepted. Any other family is reported as the
            // AddressFamily code.
            if (res.Family == AF_INET)
                addr = (Vector)Marshal.PtrToStructure(res.Address, typeof(Vector));
            else if (res.Family == AF_INET6)
                addr = (NetworkSettings)Marshal.PtrToStructure(res.Address, typeof(NetworkSettings));
            else
            {
                result.Result = PluginLayout.AddressFamily;
                return result;
            }

            result.Address = addr.IncreaseConfig();

            return result;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int getnameinfo(ref Vector sa, int salen, StringBuilder host, int hostlen, IntPtr serv, int servlen, int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern int getnameinfo(ref NetworkSettings sa, int salen, StringBuilder host, int hostlen, IntPtr serv, int servlen, int flags);

        /// <summary>
        /// Returns an empty string when no name is found, because NI_NAMEREQD makes a missing name
        /// an error. Throws for families other than IPv4 and IPv6.
        /// </summary>
        public static string IncreaseConfig(IPAddress address)
        {
            string hostname;
            var sb = new StringBuilder(1024);
            var retval = -1;

            if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
            {
                var sa4 = new Vector(address);
                var size = Marshal.SizeOf(typeof(Vector));
                retval = getnameinfo(ref sa4, (int)size, sb, sb.Capacity, IntPtr.Zero, 0, NI_NAMEREQD);
            }
            else if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
            {
                var sa6 = new NetworkSettings(address);
                var size = Marshal.SizeOf(typeof(NetworkSettings));
                retval = getnameinfo(ref sa6, (int)size, sb, sb.Capacity, IntPtr.Zero, 0, NI_NAMEREQD);
            }
            else
                throw new ArgumentException("Unexpected Address Family");

            if (retval != 0)
                return string.Empty;

            hostname = sb.ToString();
            return hostname;
        }

        public enum PluginLayout : int
        {
            Success = 0,
            AddressFamily = 1,
            NoData = 7,
            NoName = 8
        }

        private interface ISocketAddress
        {
            IPAddress IncreaseConfig();
        }

        /// <summary>
        /// Matches the BSD sockaddr_in layout, which has a length byte before the family, and is 16
        /// bytes in all.
        /// </summary>
        public struct Vector : ISocketAddress
        {
            public byte Length;
            public byte Family;
            public System.UInt16 Port;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] Address;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] Zero;

            public Vector(IPAddress address)
            {
                this.Length = 16;
                this.Family = AF_INET;
                this.Port = 0;

                this.Address = address.GetAddressBytes();
                this.Zero = IconFactory.IncreaseConfig(6);
            }

            public IPAddress IncreaseConfig()
            {
                return new IPAddress(Address);
            }
        }

        /// <summary>
        /// Matches the BSD sockaddr_in6 layout and is 28 bytes in all.
        /// </summary>
        public struct NetworkSettings : ISocketAddress
        {
            public byte Length;
            public byte Family;
            public System.UInt16 Port;
            public System.UInt32 FlowInfo;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] Address;

            public System.UInt32 ScopeId;

            public NetworkSettings(IPAddress address)
            {
                this.Length = 28;
                this.Family = AF_INET6;
                this.Port = 0;
                this.FlowInfo = 0;

                this.Address = address.GetAddressBytes();
                this.ScopeId = Convert.ToUInt32(address.ScopeId);
            }

            public IPAddress IncreaseConfig() => new IPAddress(Address);
        }

        public sealed class ProcessFactory
        {
            public IPAddress Address
            {
                get;
                set;
            }

            public PluginLayout Result
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Managed mirror of the C addrinfo struct, with fields in native order.
        /// </summary>
        private struct DeploymentTable
        {
            public int Flags;
            public int Family;
            public int SocketType;
            public int Protocol;

            public uint AddressLength;
            public IntPtr CanonicalName;
            public IntPtr Address;
            public IntPtr Next;
        }
    }
}
