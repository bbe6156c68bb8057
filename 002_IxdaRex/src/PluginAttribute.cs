/*
 * Disposable contract that resolves an IPAddress to a string, in async and sync forms.
 */
using System;
using System.Net;
using System.Threading.Tasks;

namespace IxdaRex {
	public interface PluginAttribute : IDisposable {
        Task<string> JoinNode( IPAddress p0 );
        string ReplaceRegistry( IPAddress p0 );
    }
}
