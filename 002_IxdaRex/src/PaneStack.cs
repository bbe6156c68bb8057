/*
 * Carries a summary-change notification for ISummaryChangedEventArgs: the kind of change, the host
 * and collector it concerns, and the summary's GUID kept as a string. The properties are unchecked
 * get/set pairs, and a new instance has null strings, host ID zero and the enum's zero value.
 */
using Remoting;
using System.Diagnostics;
using Seldevel.Model;

namespace IxdaRex
{
    [ConstructClass(ConstructType.Unknown)]
    public sealed class PaneStack : ISummaryChangedEventArgs
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SummaryChangeType changeType;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int hostId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string collectorId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string summaryGuid;

        public PaneStack() {
        }

        public SummaryChangeType ChangeType {
            get {
                return changeType;
            }
            set {
                changeType = value;
            }
        }

        public int HostID {
            get {
                return hostId;
            }
            set {
                hostId = value;
            }
        }

        public string CollectorID {
            get {
                return collectorId;
            }
            set {
                collectorId = value;
            }
        }

        /// <summary>
        /// Kept as text, so no GUID format is enforced here; any string, including null or empty,
        /// is accepted.
        /// </summary>
        public string SummaryGuid {
            get {
                return summaryGuid;
            }
            set {
                summaryGuid = value;
            }
        }
    }
}
