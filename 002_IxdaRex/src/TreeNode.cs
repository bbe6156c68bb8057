/*
 * Describes a target host as either an IP address with an optional alias, or a hostname with an
 * optional address-family directive. It converts between free-text input, the fields and a
 * query-string URI. The text parser normalises whitespace, strips a directive prefix, splits off
 * an alias and drops any part before '@'. It then stores an address or a hostname, and it rejects
 * a directive combined with an address and an alias combined with a hostname. PingURI writes the
 * same parameter names that the Uri parser reads back.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Collections.Specialized;

namespace IxdaRex
{
    public sealed class TreeNode
    {
        /// <summary>
        /// Gets the mnemonic prefix that matches the IP directive.
        /// </summary>
        public string Example
        {
            get
            {
                // Only idHeader selects the first prefix; every other directive value gets the
                // second.
                if ((this.IPDirective == DeploymentResolver.idHeader))
                {
                    return ContextTree.ReplaceRegistry(61285);
                }
                return (ContextTree.ReplaceRegistry(61296));
            }
        }

        /// <summary>
        /// Provides both the hostname or ip address in a friendly string. If the address is
        /// available, the string holds the IP Address and the Alias; otherwise it holds the
        /// Hostname, prefixed by the IP directive when one is set.
        /// </summary>
        public string FriendlyName
        {
            get
            {
                string result = string.Empty;

                // An address counts as present only when it is non-null and not IPAddress.None,
                // the value both parsers store when no address was found.
                if ((this.IPAddress != null) && (!this.IPAddress.Equals(IPAddress.None)))
                {
                    result = this.IPAddress.ToString();
                    if (!string.IsNullOrEmpty(this.Alias))
                        result = FunctionService.ReplaceRegistry(result, ContextTree.ReplaceRegistry(1941), this.Alias);
                }
                else
                {
                    // With no address, the hostname gets the directive's prefix only when a
                    // directive was set; otherwise it is returned unchanged.
                    if (this.IPDirective != DeploymentResolver.ReplaceRegistry)
                    {
                        result = MenuProvider.ReplaceRegistry((this.IPDirective == DeploymentResolver.idHeader ? ContextTree.ReplaceRegistry(61285) : ContextTree.ReplaceRegistry(61296)), Hostname);
                    }
                    else
                        result = Hostname;
                }
                return result;
            }
        }

        /// <summary>
        /// Gets or sets the Hostname.
        /// </summary>
        public string Hostname { get; private set; }

        public DeploymentResolver IPDirective { get; private set; }

        public AddressFamily AddressFamily
        {
            get
            {
                // idHeader maps to IPv4 and optionsInitialized to IPv6; any other value leaves the
                // family Unspecified.
                if (this.IPDirective == DeploymentResolver.idHeader)
                {
                    return AddressFamily.InterNetwork;
                }
                else if (this.IPDirective == DeploymentResolver.optionsInitialized)
                {
                    return AddressFamily.InterNetworkV6;
                }
                return AddressFamily.Unspecified;
            }
        }

        public string AddressFamilyDescription
        {
            get
            {
                if (this.IPDirective == DeploymentResolver.idHeader)
                {
                    return ContextTree.ReplaceRegistry(46416);
                }
                return ContextTree.ReplaceRegistry(46425);
            }
        }

        public Uri PingURI
        {
            get
            {
                NameValueCollection parameters = new NameValueCollection();
                // With an address, the address and optional alias are written. Otherwise the
                // hostname and any directive are written, under the keys the Uri parser reads.
                if (!this.IPAddress.Equals(IPAddress.None))
                {
                    parameters.Add(ContextTree.ReplaceRegistry(61307), this.IPAddress.ToString());
                    if (!string.IsNullOrEmpty(this.Alias))
                        parameters.Add(ContextTree.ReplaceRegistry(61312), this.Alias);
                }
                else
                {
                    parameters.Add(ContextTree.ReplaceRegistry(61323), this.Hostname);
                    if (this.IPDirective != DeploymentResolver.ReplaceRegistry)
                        parameters.Add(ContextTree.ReplaceRegistry(61340), (this.IPDirective == DeploymentResolver.idHeader ? ContextTree.ReplaceRegistry(61365) : ContextTree.ReplaceRegistry(61370)));
                }
                // The encoded parameters fill a format string, and the Uri constructor throws if
                // the resulting text is not a valid URI.
                Uri result = new Uri(MenuProvider.ReplaceRegistry(ContextTree.ReplaceRegistry(61375), ResourceQueue.JoinNode(parameters)));
                return result;
            }
        }

        public IPAddress IPAddress { get; set; }
        public string Alias { get; private set; }

        /// <summary>
        /// Parses the specified sink.
        /// </summary>
        /// <returns>The parse.</returns>
        /// <param name="sink">Sink.</param>
        public static TreeNode ReplaceRegistry(Uri sink)
        {
            TreeNode result = new TreeNode();
            // A missing hostname becomes empty, and a missing or unparseable address becomes
            // IPAddress.None, so the other members treat it as absent.
            NameValueCollection parameters = ResourceQueue.ReplaceRegistry(sink.Query);
            result.Hostname = parameters[ContextTree.ReplaceRegistry(61323)] ?? string.Empty;
            IPAddress address;
            result.IPAddress = IPAddress.TryParse(parameters[ContextTree.ReplaceRegistry(61307)], out address) ? address : IPAddress.None;
            // The directive is compared in lower case; an unrecognised value leaves IPDirective
            // unset.
            string ipDirective = parameters[ContextTree.ReplaceRegistry(61340)];
            if (ipDirective != null)
            {
                ipDirective = ipDirective.ToLowerInvariant();
                if (LineDesigner.ReplaceRegistry(ipDirective, ContextTree.ReplaceRegistry(61365)))
                    result.IPDirective = DeploymentResolver.idHeader;
                else if (LineDesigner.ReplaceRegistry(ipDirective, ContextTree.ReplaceRegistry(61370)))
                    result.IPDirective = DeploymentResolver.optionsInitialized;                
            }
            // Alias stays null when the parameter is missing, which FriendlyName and PingURI treat
            // like an empty alias.
            result.Alias = parameters[ContextTree.ReplaceRegistry(61312)];
            return result;
        }

        /// <summary>
        /// Parses the given string argument and produces a TreeNode.
        /// </summary>
        /// <param name="input">The input.</param>
        public static TreeNode ReplaceRegistry(string input)
        {
            // Only leading and trailing backslashes are trimmed, so "\\host" becomes "host" and
            // inner backslashes remain.
            if (input.Contains('\\'))
                input = input.Trim('\\');

            TreeNode result = new TreeNode();
            // Blank input, including input that was only backslashes, is rejected before any
            // parsing.
            if (string.IsNullOrWhiteSpace(input))
                throw new SolutionSettings(ContextTree.ReplaceRegistry(61420), ContextTree.ReplaceRegistry(61435));

            string mnemonic = input;
            // Splitting with an empty separator array splits on whitespace, and dropping empty
            // entries collapses runs of whitespace and removes it at both ends.
            mnemonic = String.Join(ContextTree.ReplaceRegistry(1941), mnemonic.Split(new char[0],
                StringSplitOptions.RemoveEmptyEntries));

            // The prefix test ignores case; on a match, the first five characters are removed and
            // the directive is recorded.
            if (mnemonic.ToLowerInvariant().StartsWith(ContextTree.ReplaceRegistry(61285)))
            {
                mnemonic = mnemonic.Remove(0, 5).Trim();
                result.IPDirective = DeploymentResolver.idHeader;
            }
            else if (mnemonic.ToLowerInvariant().StartsWith(ContextTree.ReplaceRegistry(61296)))
            {
                mnemonic = mnemonic.Remove(0, 5).Trim();
                result.IPDirective = DeploymentResolver.optionsInitialized;
            }
            result.Alias = string.Empty;
            // A remaining space splits the text once: "host1 lab box" gives host "host1" and alias
            // "lab box".
            int test_count = mnemonic.Count(c => c == ' ');
            if (test_count > 0)
            {
                string[] alias_split = mnemonic.Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                mnemonic = alias_split[0].Trim();
                result.Alias = alias_split[1].Trim();
            }

            // Only the part after the first '@' is kept, so "user@host" yields "host" and "a@b@c"
            // yields "b".
            if (mnemonic.Contains('@'))
                mnemonic = mnemonic.Split('@')[1].Trim();

            Uri test = null;
            if (!Uri.TryCreate(mnemonic, UriKind.RelativeOrAbsolute, out test))
                throw new SolutionSettings(ContextTree.ReplaceRegistry(61420), String.Format(ContextTree.ReplaceRegistry(61498), mnemonic));

            string hostname = test.IsAbsoluteUri ? test.Host : test.OriginalString;
            if (!string.IsNullOrWhiteSpace(hostname))
                mnemonic = hostname;

            IPAddress adr = null;
            if (IPAddress.TryParse(mnemonic, out adr))
            {
                if (((adr.AddressFamily == AddressFamily.InterNetwork) && (adr.Equals(IPAddress.Any) || adr.Equals(IPAddress.None)))
                || ((adr.AddressFamily == AddressFamily.InterNetworkV6) && (adr.Equals(IPAddress.IPv6Any) || adr.Equals(IPAddress.IPv6None))))
                    throw new SolutionSettings(ContextTree.ReplaceRegistry(61420), ContextTree.ReplaceRegistry(61581));

                result.IPAddress = adr;
                result.Hostname = string.Empty;

                // Address and Hostname are set before this check because the error message builds
                // PingURI from them.
                if (result.IPDirective != DeploymentResolver.ReplaceRegistry)
                    throw new SolutionSettings(ContextTree.ReplaceRegistry(61420), String.Format(ContextTree.ReplaceRegistry(61650), result.PingURI));
            }
            else
            {
                // The second trim removes backslashes that the '@' and URI steps can leave at the
                // edges.
                result.Hostname = mnemonic.Trim('\\');
                result.IPAddress = IPAddress.None;
                if (!string.IsNullOrEmpty(result.Alias))
                    throw new SolutionSettings(ContextTree.ReplaceRegistry(61420), String.Format(ContextTree.ReplaceRegistry(61814), result.Alias, mnemonic));
            }
            return result;
        }
    }
}
