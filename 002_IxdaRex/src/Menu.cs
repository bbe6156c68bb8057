/*
 * Declares a callback taking an EditorScope and a float latency, and the MenuEditor contract: a
 * settable record of latency average, minimum and maximum, sent and lost counts, jitter, two
 * flags, a host database id and a timestamp.
 */
using Seldevel.Model;
using source = Seldevel.Model;
namespace IxdaRex
{
    public delegate void MenuDesigner(EditorScope host, float latency);
    public interface MenuEditor
    {
        float LatencyAverage {
            get;
            set;
        }

        float LatencyMinimum {
            get;
            set;
        }

        float LatencyMaximum {
            get;
            set;
        }

        int SentCount {
            get;
            set;
        }

        int LostCount {
            get;
            set;
        }

        bool HasStartStop {
            get;
            set;
        }


        bool HasNonParticipating {
            get;
            set;
        }

        float Jitter {
            get;
            set;
        }

        int HostDbId {
            get;
            set;
        }

        System.DateTime Timestamp {
            get;
            set;
        }
    }
}
