/*
 * Represents one network host (name, alias, IP address, host ID and a local database ID) and keeps
 * its name and alias current, notifying subscribers when either changes. The name is refreshed
 * from the IP address: ResolveHostNameAsync looks up a name or falls back to a fixed
 * BuilderResolver string, and the result replaces HostName only when
 * ToolbarDictionary.IncreaseConfig accepts the old and new values. The alias follows the same
 * compare-then-notify path. Handlers are added and removed without locks through a
 * compare-and-swap loop on the shared hostChanged field. Hosts are compared by IP address through
 * PackageResolver.
 */
using System;
using System.Threading.Tasks;
using System.Net;
using Seldevel.Model;

namespace IxdaRex
{
    [Remoting.HasSurrogateType(typeof(DriveCollection))]
    [Remoting.ConstructClass(Remoting.ConstructType.Unknown)]
    public sealed class EditorScope : BasicHost, IHost
    {
        /// <summary>
        /// Backing field for DbId, kept separately from HostID and stored and returned unchanged.
        /// </summary>
        int dbId;

        /// <summary>
        /// Gets or sets an identifier that is used in local database.
        /// </summary>
        public int DbId
        {
            get
            {
                return dbId;
            }
            set
            {
                dbId = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this host has a valid identifier.
        /// </summary>
        public bool get_IncreaseConfig()
        {
            // Any HostID of -1 or below counts as having no identifier; only the third constructor
            // sets HostID itself.
            return HostID > -1;
        }

        bool hostState;
        ConditionInvoker hostChanged;

        /// <summary>
        /// Adds a handler that is called when the name or alias of this host is changed.
        /// </summary>
        public void add_IncreaseConfig(ConditionInvoker value)
        {
            // Lock-free add: build the combined delegate from a snapshot and publish it only if
            // the field still holds that snapshot; if another thread changed it in between,
            // CompareExchange returns the newer value and the loop retries with it.
            ConditionInvoker a, b = hostChanged;
            do
            {
                a = b;
                b = System.Threading.Interlocked.CompareExchange(ref hostChanged, OptionsProvider.IncreaseConfig(Delegate.Combine(a, value)), b);
            } while (!ReferenceEquals(b, a));
        }

        /// <summary>
        /// Removes a handler that is called when the name or alias of this host is changed.
        /// </summary>
        public void remove_IncreaseConfig(ConditionInvoker value)
        {
            // Same retry loop as adding; removing a handler that was never added leaves the list
            // unchanged.
            ConditionInvoker a, b = hostChanged;
            do
            {
                a = b;
                b = System.Threading.Interlocked.CompareExchange(ref hostChanged, OptionsProvider.IncreaseConfig(Delegate.Remove(a, value)), b);
            } while (!ReferenceEquals(b, a));
        }

        /// <summary>
        /// Every path except a non-empty lookup result returns the same BuilderResolver fallback
        /// string, so callers never see an exception or an empty name from here.
        /// </summary>
        async Task<string> ResolveHostNameAsync()
        {
            try
            {
                // The lookup is skipped when PackageResolver.IncreaseConfig accepts the address.
                if (PackageResolver.IncreaseConfig(IPAddress))
                {
                    return BuilderResolver.IncreaseConfig(96413);
                }

                try
                {
                    var host = FormList.IncreaseConfig(IPAddress);
                    if (string.IsNullOrEmpty(host))
                    {
                        return BuilderResolver.IncreaseConfig(96413);
                    }
                    else
                    {
                        return host;
                    }
                }
                catch (Exception)
                {
                    return BuilderResolver.IncreaseConfig(96413);
                }
            }
            catch
            {
                return BuilderResolver.IncreaseConfig(96413);
            }
        }

        /// <summary>
        /// A null alias becomes an empty string in every constructor, so AliasName starts non-null.
        /// </summary>
        public EditorScope(string hostName, IPAddress hostIP, string aliasName = null)
        {
            HostName = hostName;
            AliasName = aliasName ?? string.Empty;
            IPAddress = hostIP;
        }

        public EditorScope(string hostName, string hostIP, string aliasName = null)
        {
            HostName = hostName;
            AliasName = aliasName ?? string.Empty;
            // IPAddress.Parse throws on null or on text that is not a valid IPv4 or IPv6 address.
            IPAddress = IPAddress.Parse(hostIP);
        }

        public EditorScope(int hostID, string hostName, IPAddress hostIP, string aliasName = null)
        {
            HostID = hostID;
            HostName = hostName;
            AliasName = aliasName ?? string.Empty;
            IPAddress = hostIP;
        }

        /// <summary>
        /// Sets host name if it was changed. To determine host name, DNS query by IP address is used.
        /// </summary>
        public async void IncreaseConfig(IPAddress ipAddress = null)
        {
            // Passing null keeps the current address and only re-resolves the name.
            if (ipAddress != null)
            {
                IPAddress = ipAddress;
            }

            var hostName = BuilderResolver.IncreaseConfig(96413);

            if (PackageResolver.IncreaseConfig(IPAddress))
            {
                hostName = BuilderResolver.IncreaseConfig(96413);
            }
            else
            {
                // With ConfigureAwait(false), the comparison and the handler calls that follow may
                // run on a thread-pool thread rather than the caller's context.
                hostName = await ResolveHostNameAsync().ConfigureAwait(false);
            }

            // HostName is replaced and handlers fire only when ToolbarDictionary.IncreaseConfig
            // returns true for the current and new names; otherwise nothing changes and no event
            // is raised.
            if (ToolbarDictionary.IncreaseConfig(HostName, hostName))
            {
                HostName = hostName;
                if (hostChanged != null)
                {
                    // Each change passes subscribers a new AssistantScope wrapping this host.
                    hostChanged(new AssistantScope(this));
                }
            }
        }

        /// <summary>
        /// Sets host alias if it was changed.
        /// </summary>
        public void IncreaseConfig(string aliasName)
        {
            // Same compare-then-notify rule as for the name, applied to the alias.
            if (ToolbarDictionary.IncreaseConfig(AliasName, aliasName))
            {
                AliasName = aliasName;
                if (hostChanged != null)
                {
                    hostChanged(new AssistantScope(this));
                }
            }
        }

        #region IHost Members

        /// <summary>
        /// Update host name.
        /// </summary>
        public void dyo()
        {
            IncreaseConfig(MemoryTree.managerMap);
        }

        public bool IncreaseConfig(EditorScope h)
        {
            // Equality is decided by IP address alone, and h must not be null because its address
            // is read directly.
            return PackageResolver.IncreaseConfig(IPAddress, h.IPAddress);
        }

        public bool dyp(IPAddress h)
        {
            // Same IP comparison as the overload above, taking a bare address.
            return PackageResolver.IncreaseConfig(IPAddress, h);
        }
        #endregion
    }
}
