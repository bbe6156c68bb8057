/*
 * Contract that reads a Stream with a DockingPaneDictionary and yields a string asynchronously.
 */
using System.Threading.Tasks;
using System.IO;

namespace IxdaRex {
    public interface NetworkCollection {
        Task<string> ReplaceRegistry(System.IO.Stream p0, DockingPaneDictionary p1);
    }
}
