using System;
using Seldevel.PacketGenerator;

namespace IxdaRex
{
    public static class PathEventArgs
    {
        public static short managerMap;
        public static byte  ctd;
        public static short categoryInstance;
        public static short timerPosition;
        public static short captionHandle;
        public static short childTimer;
        public static short managerPosition;
        public static short nameAvailable;
        public sealed class FormDictionary
        {
            public NodeSerializer managerMap;
            public byte cte;
            public ushort ctf;
            public ushort categoryInstance;
            public ushort timerPosition;
            public byte[] ctg;
            public byte[] IncreaseConfig()
            {
                // Layout: type at 0, code at 1, checksum at 2-3 (left zero here), identifier at
                // 4-5, sequence at 6-7, payload from 8. A 32-byte payload gives a 40-byte packet.
                byte[] buffer = IconFactory.IncreaseConfig(8 + (int)ComponentTree.IncreaseConfig(ctg));

                byte[] packet = buffer; // For readability
                packet[0] = (byte)managerMap;
                packet[1] = this.cte;
                Buffer.BlockCopy(ctg, 0, packet, 8, (int)ComponentTree.IncreaseConfig(ctg));

                // BitConverter uses machine byte order, so on little-endian hosts the identifier
                // and sequence are written low byte first.
                byte[] identifierBytes = BitConverter.GetBytes(categoryInstance);
                Buffer.BlockCopy(identifierBytes, 0, packet, 4, 2);
                byte[] sequenceBytes = BitConverter.GetBytes(timerPosition);
                Buffer.BlockCopy(sequenceBytes, 0, packet, 6, 2);

                return packet;
            }
        }
        public sealed class MethodTree
        {
            public AddinSite managerMap;
            public byte cth;
            public ushort cti;
            public ushort categoryInstance;
            public byte[] ctj;
            public byte[] IncreaseConfig()
            {
                byte[] buffer = IconFactory.IncreaseConfig(8 + (int)ComponentTree.IncreaseConfig(ctj));

                byte[] packet = buffer; // For readability
                packet[0] = (byte)managerMap;
                packet[1] = cth;
                Buffer.BlockCopy(ctj, 0, packet, 8, (int)ComponentTree.IncreaseConfig(ctj));

                byte[] identifierBytes = BitConverter.GetBytes(cti);
                Buffer.BlockCopy(identifierBytes, 0, packet, 4, 2);
                byte[] sequenceBytes = BitConverter.GetBytes(categoryInstance);
                Buffer.BlockCopy(sequenceBytes, 0, packet, 6, 2);

                // One's-complement checksum over the whole packet while bytes 2-3 are still zero.
                ulong sum = 0;
                int index = 0;
                // Adds 16-bit words; a 9-byte packet sums offsets 0, 2, 4, 6 and stops at 8.
                while (index < (int)ComponentTree.IncreaseConfig(packet) - 1)
                {
                    sum += BitConverter.ToUInt16(packet, index);
                    index += 2;
                }
                // An odd final byte is added on its own, as the low byte of a word.
                if (index != (int)ComponentTree.IncreaseConfig(packet))
                    sum += packet[index];
                // Folds carries back into 16 bits, e.g. 0x2ABCD becomes 0xABCD + 0x2 = 0xABCF; the
                // second fold handles a carry from the first.
                sum = (sum >> 16) + (sum & 0xffff);
                sum += (sum >> 16);
                UInt16 answer = (UInt16)~sum;

                // Written with the same byte order used for the sum, so the two stay consistent.
                byte[] checksumBytes = BitConverter.GetBytes(answer);
                Buffer.BlockCopy(checksumBytes, 0, packet, 2, 2);
                return packet;
            }
        }
        

        public enum AddinSite : byte
        {
            managerMap = 0,
            categoryInstance = 8,
            timerPosition = 13,
            captionHandle = 14,
            childTimer = 15,
            managerPosition = 16,
            nameAvailable = 3,
            generatorLength = 4,
            dataMap = 5,
            sessionCache = 11,
            propStoreHandle = 12

        }

        public enum NodeSerializer : byte
        {
            managerMap = 1,
            categoryInstance = 2,
            timerPosition = 3,
            captionHandle = 4,
            childTimer = 128,
            managerPosition = 129,
        }

    }
    public sealed class FormProvider
    {
        private long _when;
        private DateTime _forcePausedTreshold;
        private DeploymentTree _callback;
        private string _collectorID;
        private TimeSpan _traceInterval;
        private int _mostRecentHopCount;
        private bool _startTrace;

        public long When { get => _when; set => _when = value; }
        public DateTime ForcePausedTreshold { get => _forcePausedTreshold; set => _forcePausedTreshold = value; }
        public DeploymentTree Callback { private get => _callback; set => _callback = value; }
        public string CollectorID { get => _collectorID; set => _collectorID = value; }
        public TimeSpan TraceInterval { get => _traceInterval; set => _traceInterval = value; }
        public int MostRecentHopCount { get => _mostRecentHopCount; set => _mostRecentHopCount = value; }
        public bool IsStartTrace { get => _startTrace; set => _startTrace = value; }

        public void IncreaseConfig(TimeSpan a) => Callback(a, IsStartTrace, ForcePausedTreshold);
    }
    public sealed class XmlFileInfo
    {
        private Action<PacketInformation> _packetResponseCallback;
        private Action<Exception> _engineContextExceptionCallback;

        public Action<PacketInformation> PacketResponseCallback { get => _packetResponseCallback; set => _packetResponseCallback = value; }
        public Action<Exception> EngineContextExceptionCallback { get => _engineContextExceptionCallback; set => _engineContextExceptionCallback = value; }
    }
}
