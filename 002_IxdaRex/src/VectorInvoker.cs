/*
 * Builds comma-separated rows of text in a StringBuilder and tracks the current row and column.
 * AddCell appends a value to the current row, and NewRow ends that row. ToString and WriteTo
 * output the text built so far.
 */
using System.IO;
using System.Text;

namespace IxdaRex
{
    public sealed class VectorInvoker
    {
        public int CursorRow { get; private set; }
        public int CursorCol { get; private set; }
        public StringBuilder Data { get; private set; } = new StringBuilder();

        public void NewRow(string prefix = null)
        {
            // A line break is added only when the current row has a cell, so calling NewRow at the
            // start or twice in a row adds no empty line.
            if (CursorCol > 0)
            {
                Data.Append(System.Environment.NewLine);
                CursorRow++;
                CursorCol = 0;
            }

            if (prefix != null)
                AddCell(prefix);
        }

        public void AddCell(string pw)
        {
            // A comma goes before every cell except the first in a row. The value is appended as
            // given.
            if (CursorCol > 0)
                Data.Append(",");

            Data.Append(pw);
            CursorCol++;
        }

        public override string ToString()
        {
            return Data.ToString();
        }

        public void WriteTo(System.IO.Stream stream)
        {
            // Disposing the writer also closes the stream that was passed in.
            using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
            {
                writer.Write(this.Data);
            }
        }
    }
}
