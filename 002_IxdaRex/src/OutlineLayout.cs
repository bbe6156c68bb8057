/*
 * An immutable key made of a process id and an IP address, built directly or from a
 * SymbolFactory's ProcessID and IP. Two instances are equal only when both parts match. The hash
 * comes from a Tuple of the two, computed once, so instances can serve as dictionary or set keys.
 */
using System;
using System.Net;
using Foundation;
using AppKit;

namespace IxdaRex
{
    /// <summary>
    /// Identifies a session by process id and IP address.
    /// </summary>
    public sealed class OutlineLayout : IEquatable<OutlineLayout>
    {
        [System.Diagnostics.DebuggerBrowsable (System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly int processId;

        [System.Diagnostics.DebuggerBrowsable (System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly IPAddress ip;

        readonly int hashCode;

        public OutlineLayout (int pid, IPAddress ip)
        {
            processId = pid;
            this.ip = ip;
            // Both fields are readonly, so the hash is computed once here and never changes.
            hashCode = Tuple.Create (pid, ip).GetHashCode ();
        }

        public OutlineLayout (SymbolFactory session) : this (session.ProcessID, session.IP) {
        }

        /// <summary>
        /// Gets the process ID.
        /// </summary>
        /// <returns>The process ID.</returns>
        public int ProcessID {
            get {
                return processId;
            }
        }

        /// <summary>
        /// Gets the IP.
        /// </summary>
        /// <returns>The IP.</returns>
        public IPAddress IP {
            get {
                return ip;
            }
        }

        public override int GetHashCode ()
        {
            return hashCode;
        }

        public override bool Equals (object obj)
        {
            // Any object that is not an OutlineLayout becomes null through "as", and so compares
            // unequal.
            return Equals (obj as OutlineLayout);
        }

        public bool Equals (OutlineLayout other)
        {
            // A null other gives false. ProcessID is compared before IP, so a mismatch there skips
            // the address comparison.
            return other != null && other.ProcessID == ProcessID && other.IP.Equals (IP);
        }
    }
}
