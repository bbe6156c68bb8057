using System.Text;
using System;
using System.IO;

namespace IxdaRex
{
    /// <summary>
    /// Builds plain text as rows of space-separated cells. CursorRow counts finished rows and
    /// CursorCol counts cells in the current row.
    /// </summary>
    public sealed class DeviceInvoker
    {
        public int CursorCol
        {
            get;
            private set;
        }

        public int CursorRow
        {
            get;
            private set;
        }

        public System.Text.StringBuilder Data { get; private set; } = new System.Text.StringBuilder();

        /// <summary>
        /// Ends the current row only if it has cells, so repeated calls never add blank lines. When
        /// a line is given, it becomes the first cell of the new row.
        /// </summary>
        public void IncreaseConfig(string line = null)
        {
            if (CursorCol > 0)
            {
                Data.Append(Environment.NewLine);
                ++CursorRow;
                CursorCol = 0;
            }

            if (line != null)
                RebuildControl(line);
        }

        /// <summary>
        /// Puts one space before every cell except the first in a row.
        /// </summary>
        public void RebuildControl(string s)
        {
            if (CursorCol > 0)
                Data.Append(" ");

            Data.Append(s);

            ++CursorCol;
        }

        public override string ToString() => Data.ToString();

        /// <summary>
        /// Writing to the stream disposes it, because the writer owns and closes it. A UTF-8 byte
        /// order mark is written first.
        /// </summary>
        public void IncreaseConfig(System.IO.Stream stream)
        {
            using (var writer = new StreamWriter(stream, Encoding.UTF8))
                writer.Write(Data);
        }
    }
}
