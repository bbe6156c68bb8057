/*
 * Keeps a single process-wide static ProjectSerializer reference, null until assigned.
 */
using System.Numerics;
using Seldevel.Model;
using Seldevel.Persistence;
namespace IxdaRex
{
    internal sealed class AssistantInvoker
    {
        internal static ProjectSerializer managerMap;
    }
}
