/*
 * Declares holders for a static list of PartitionStack, a FormProvider and an int array, plus a
 * void callback for host alert-change arguments.
 */
using System.Collections.Generic;
using System.Timers;
using Seldevel.Controller;
using Seldevel.Utils;
namespace IxdaRex
{
    internal sealed class OutlineAttribute
    {
        internal static List<PartitionStack> managerMap;
    }
    internal sealed class OutlineCollection
    {
        internal static FormProvider managerMap;
    }
    public delegate void OutlineService(IHostHasAlertChangedArgs args);
    internal sealed class OutlineTable
    {
        internal static int[] managerMap;
    }
}
