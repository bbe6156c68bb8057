/*
 * Extends ProjectHelper; JoinNode asynchronously yields an A, where A must derive from
 * DiskFactory.
 */
using Seldevel.Persistence;
using System.Threading.Tasks;

namespace IxdaRex {
    public interface Toolbox<A> : ProjectHelper where A : DiskFactory {
        Task<A> JoinNode( DockingPaneDictionary p0 );
    }
}
