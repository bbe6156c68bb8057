/*
 * Holds one static ActivityTree reference, shared by all code in the process.
 */
using Seldevel.Utils;
using Seldevel.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seldevel.Licensing;
namespace IxdaRex
{
    internal sealed class AssemblyFactory
    {
        internal static ActivityTree managerMap;
    }
}
