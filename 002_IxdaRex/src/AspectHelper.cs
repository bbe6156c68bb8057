/*
 * Holds four plain values behind properties with no validation or logic: an AddinConverter, a
 * string ID, an integer ID and a flag. The DebuggerBrowsable Never attribute hides each backing
 * field, so the debugger lists only the properties.
 */
using System.Diagnostics;

namespace IxdaRex
{
    public sealed class AspectHelper
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private AddinConverter newTimeGraphVM;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string collectorID;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int hostID;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool timegraphAdded;

        public AddinConverter NewTimeGraphVM
        {
            get => newTimeGraphVM;
            set => newTimeGraphVM = value;
        }

        public string CollectorID
        {
            get => collectorID;
            set => collectorID = value;
        }

        public int HostID
        {
            get => hostID;
            set => hostID = value;
        }

        public bool TimegraphAdded
        {
            get => timegraphAdded;
            set => timegraphAdded = value;
        }
    }
}
