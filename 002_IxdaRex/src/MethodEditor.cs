/*
 * Holds one static string, null until assigned, shared across the process.
 */
using System.Data.SQLite;
using Newtonsoft.Json.Linq;
namespace IxdaRex
{
    internal sealed class MethodEditor
    {
        internal static string managerMap;
    }
}
