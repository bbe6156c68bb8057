/*
 * Defines a public enum with explicit values 0, 1 and 2, and a holder for one static reflected
 * ConstructorInfo.
 */
using System.Net.Http;
using Seldevel.Utils;
using Seldevel.Alerts;
using Seldevel.Model;
using Seldevel.Persistence;
namespace IxdaRex
{
    public enum AssistantCollection
    {
        managerMap = 0,
        categoryInstance = 1,
        timerPosition = 2
    }
    internal sealed class AssistantDictionary
    {
        internal static System.Reflection.ConstructorInfo managerMap;
    }
}
