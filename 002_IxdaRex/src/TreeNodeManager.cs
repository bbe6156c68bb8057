/*
 * Async contract that takes a MemoryStream package and a ToolbarQueue and yields a string.
 */
using System.IO;
using System.Threading.Tasks;
using Seldevel.Persistence;

namespace IxdaRex
{
	public interface TreeNodeManager
    {
        Task<string> IncreaseConfig(System.IO.MemoryStream package, ToolbarQueue theDelegate);
    }
}
