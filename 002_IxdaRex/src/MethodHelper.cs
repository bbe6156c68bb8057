/*
 * Holds one static array of ISessionSnapshot whose elements any holder can replace.
 */
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Data.SQLite;
using Seldevel.ScriptedDOMPage;
using Seldevel.Utils;
namespace IxdaRex
{
    internal sealed class MethodHelper
    {
        internal static Seldevel.Persistence.ISessionSnapshot[] managerMap;
    }
}
