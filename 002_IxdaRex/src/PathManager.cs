/*
 * A TextFileEditor that resolves a host to IP addresses. Each call creates a ConfigAttribute,
 * which is disposed once JoinNode has returned. Its own Dispose does nothing.
 */
using System;
using AppKit;
using System.Net;
using System.Xml.Serialization;
using Seldevel;
using System.Net.NetworkInformation;
using Foundation;

namespace IxdaRex
{
    public sealed class PathManager : TextFileEditor, IDisposable
    {
        public PathManager () : base() {
        }

        public void Dispose ()
        {
        }

        /// <summary>
        /// Resolves the url.
        /// </summary>
        /// <returns>The url.</returns>
        /// <param name="host">Host.</param>
        public IPAddress[] Resolve (string host)
        {
            using (var resolver = new ConfigAttribute (host)) {
                return resolver.JoinNode ();
            }
        }
    }
}
