/*
 * Reads and writes the uncompressed header block that opens the trace file: an id byte, a header
 * string, a padding byte, the version as a double and a compression flag. The static reader
 * consumes the fields in the writer's order and throws when one does not match. For versions below
 * nameAvailable it also reads two length-prefixed strings that the instance writer never emits, so
 * anything written here must carry nameAvailable or later.
 */
using System;
using System.IO;
using System.Text;
using Seldevel.Model;
using Chronic;

namespace IxdaRex {
    public sealed class AssemblyStack {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private byte fileId;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string headerString;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private decimal fileVersion;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool isCompressed;

        public AssemblyStack() {
        }

        public byte FileId {
            get { return fileId; }
            internal set { fileId = value; }
        }

        public string HeaderString {
            get { return headerString; }
            internal set { headerString = value; }
        }

        public decimal FileVersion {
            get { return fileVersion; }
            internal set { fileVersion = value; }
        }

        public bool IsCompressed {
            get { return isCompressed; }
            set { isCompressed = value; }
        }

        /// <summary>
        /// Known file versions. Reading rejects anything below cjc, and only versions before
        /// nameAvailable carry the two name strings in the header.
        /// </summary>
        public const decimal cjc = 2.10m;
        public const decimal categoryInstance = 2.30m;
        public const decimal timerPosition = 2.31m;
        public const decimal captionHandle = 2.32m;
        public const decimal childTimer = 4.00m;
        public const decimal managerPosition = 4.01m;
        public const decimal nameAvailable = 4.10m;
        public static string managerMap;
        public static byte cjb;

        /// <summary>
        /// Checks run in this order: version, then header string, then FileId. An old-versioned
        /// file with a bad header therefore reports the version message. The number of chars read
        /// comes from the expected string 100730, so a wrong header still consumes that many chars
        /// before the check fails.
        /// </summary>
        public static AssemblyStack IncreaseConfig(BinaryReader reader, out string dbName, out string tableName) {
            AssemblyStack b = new AssemblyStack();
            b.HeaderString = string.Empty;
            b.FileId = reader.ReadByte();
            b.HeaderString = new string(reader.ReadChars(BuilderResolver.IncreaseConfig(100730).Length));
            if (ToolbarDictionary.IncreaseConfig(b.HeaderString, BuilderResolver.IncreaseConfig(100730)))
                throw new Exception(BuilderResolver.IncreaseConfig(101113));
            reader.ReadByte();
            // Rounding to four places makes comparisons with the decimal constants exact. For
            // example, 4.10m written as a double reads back as 4.1000, which counts as equal to
            // nameAvailable and takes the no-names branch.
            b.FileVersion = decimal.Round((decimal)reader.ReadDouble(), 4);
            if (b.FileVersion < AssemblyStack.cjc)
                throw new Exception(BuilderResolver.IncreaseConfig(101214));
            if (!string.Equals(b.HeaderString, BuilderResolver.IncreaseConfig(100730)))
                throw new Exception(BuilderResolver.IncreaseConfig(101305));
            if (b.FileId != 0xFF)
                throw new Exception(BuilderResolver.IncreaseConfig(101305));

            // Files before nameAvailable carry the target address and name here; from that
            // version on they are in the context that follows, so the writer puts none here.
            if (b.FileVersion < AssemblyStack.nameAvailable) {
                dbName = SolutionTable.IncreaseConfig(reader);
                tableName = SolutionTable.IncreaseConfig(reader);
            } else {
                dbName = string.Empty;
                tableName = string.Empty;
            }

            b.IsCompressed = reader.ReadBoolean();
            return b;
        }

        /// <summary>
        /// No name strings are written, so FileVersion must be nameAvailable or later for the
        /// reader to stay in step. HeaderString goes out as ASCII bytes with no length prefix.
        /// </summary>
        public void IncreaseConfig(BinaryWriter writer) {
            writer.Write(FileId);
            writer.Write(Encoding.ASCII.GetBytes(HeaderString));

            // This single zero byte is the one the reader skips before the version.
            writer.Write(new byte[1]);

            writer.Write((double)FileVersion);
            writer.Write(IsCompressed);
        }
    }
}
