/*
 * Summary figures for one host at a fixed timestamp: flags, jitter, average, maximum and minimum
 * latency, sent and lost counts, and a database id. Only the timestamp is fixed, by the
 * constructor, and every other property can be set at any time. ReceivedCount is not stored but
 * derived from the two counts. ToString puts labels and selected values into a format string
 * obtained from ContextTree.
 */
using Seldevel.Model;
using System;
namespace IxdaRex
{
    public sealed class SymbolInvoker : ComponentInvoker
    {
        public bool HasNonParticipating
        {
            get
            {
                return hasNonParticipating;
            }
            set
            {
                hasNonParticipating = value;
            }
        }

        public bool HasStartStop
        {
            get
            {
                return hasStartStop;
            }
            set
            {
                hasStartStop = value;
            }
        }

        public float Jitter
        {
            get
            {
                return jitter;
            }
            set
            {
                jitter = value;
            }
        }

        /// <summary>
        /// The latency figures start at -1 until they are set, so a negative value means no figure
        /// has been assigned.
        /// </summary>
        public float LatencyAverage
        {
            get
            {
                return latencyAverage;
            }
            set
            {
                latencyAverage = value;
            }
        }

        public float LatencyMaximum
        {
            get
            {
                return latencyMaximum;
            }
            set
            {
                latencyMaximum = value;
            }
        }

        public float LatencyMinimum
        {
            get
            {
                return latencyMinimum;
            }
            set
            {
                latencyMinimum = value;
            }
        }

        public int LostCount
        {
            get
            {
                return lostCount;
            }
            set
            {
                lostCount = value;
            }
        }

        public int SentCount
        {
            get
            {
                return sentCount;
            }
            set
            {
                sentCount = value;
            }
        }

        /// <summary>
        /// Computed on every read with no clamping. For example, 10 sent and 2 lost gives 8, and
        /// more lost than sent gives a negative number.
        /// </summary>
        public int ReceivedCount
        {
            get
            {
                return SentCount - LostCount;
            }
        }

        public int HostDbId
        {
            get
            {
                return hostDbId;
            }
            set
            {
                hostDbId = value;
            }
        }

        /// <summary>
        /// Read-only. Set once in the constructor and backed by a readonly field.
        /// </summary>
        public DateTime Timestamp
        {
            get
            {
                return timestamp;
            }
        }

        /// <summary>
        /// The 14 arguments alternate between a label from ContextTree and a value. LatencyMaximum,
        /// LatencyMinimum, HostDbId and ReceivedCount are not included. The format string may use
        /// placeholders {0} to {13}, and a higher index makes string.Format throw FormatException.
        /// </summary>
        public override string ToString()
        {
            string format = ContextTree.ReplaceRegistry(71217);
            // The array returned here must hold at least 14 elements, or the writes below throw
            // IndexOutOfRangeException.
            object[] args = DiskToken.ReplaceRegistry(14);
            args[0] = ContextTree.ReplaceRegistry(18922);
            args[1] = Timestamp;
            args[2] = ContextTree.ReplaceRegistry(18883);
            args[3] = HasNonParticipating;
            args[4] = ContextTree.ReplaceRegistry(18858);
            args[5] = HasStartStop;
            args[6] = ContextTree.ReplaceRegistry(2722);
            args[7] = Jitter;
            args[8] = ContextTree.ReplaceRegistry(18716);
            args[9] = LatencyAverage;
            args[10] = ContextTree.ReplaceRegistry(18803);
            args[11] = SentCount;
            args[12] = ContextTree.ReplaceRegistry(18822);
            args[13] = LostCount;
            return string.Format(format, args);
        }

        public SymbolInvoker(DateTime timestamp)
            : base()
        {
            this.timestamp = timestamp;
        }

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool hasNonParticipating;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool hasStartStop;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private float jitter;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private float latencyAverage = -1f;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private float latencyMaximum = -1f;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private float latencyMinimum = -1f;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private int lostCount;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private int sentCount;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private int hostDbId;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly DateTime timestamp;
    }
}
