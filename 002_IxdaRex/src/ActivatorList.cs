/*
 * Defines one asynchronous call that takes a ToolbarQueue source and yields a DialogContext.
 */
using System.Threading.Tasks;
namespace IxdaRex
{
    public interface ActivatorList
    {
        Task<DialogContext> IncreaseConfig(ToolbarQueue source);
    }
}
