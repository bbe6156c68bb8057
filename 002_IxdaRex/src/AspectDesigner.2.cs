/*
 * Keeps one static sequence of Task objects, shared process-wide and initially null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Seldevel.Controller;
namespace IxdaRex
{
    internal sealed class AspectDesigner
    {
        internal static IEnumerable<Task> managerMap;
    }
}
