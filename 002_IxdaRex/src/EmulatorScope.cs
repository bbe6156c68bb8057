using System.Collections.Generic;
using AppKit;
using Foundation;
using IxdaRex.Mac;
using Seldevel.Model;
using Seldevel.Settings.Mac;
using IHostArray = System.Collections.Generic.IList<Seldevel.Model.IHostView>;
namespace IxdaRex
{
    internal sealed class EmulatorScope
    {
        internal static IProgressInfo managerMap;
    }
}
