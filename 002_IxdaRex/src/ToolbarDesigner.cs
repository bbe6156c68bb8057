using System;

namespace IxdaRex
{
    /// <summary>
    /// Four float fields for toolbar geometry, held as X, Y, Width and Height.
    /// </summary>
    public sealed class ToolbarDesigner
    {
        public ToolbarDesigner()
        {
        }

        public ToolbarDesigner(float x, float y, float width, float height)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }

        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }

        /// <summary>
        /// Formats with the invariant culture so the decimal point is always '.', whatever the
        /// user's locale. For example, 1.5, 2, 100 and 20 give "1.5 2 100 20".
        /// </summary>
        public override string ToString()
        {
            var sep = " ";

            var fields = new string[4];
            fields[0] = X.ToString(System.Globalization.CultureInfo.InvariantCulture);
            fields[1] = Y.ToString(System.Globalization.CultureInfo.InvariantCulture);
            fields[2] = Width.ToString(System.Globalization.CultureInfo.InvariantCulture);
            fields[3] = Height.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return String.Join(sep, fields);
        }

        /// <summary>
        /// Returns a new instance and leaves this one unchanged. The input needs at least four
        /// comma-separated floats in invariant form. Fewer throw IndexOutOfRangeException, bad
        /// numbers throw FormatException, and any extra fields are ignored.
        /// </summary>
        public ToolbarDesigner IncreaseConfig(string tokenized)
        {
            var parts = tokenized.Split(new char[] { ',' });
            return new ToolbarDesigner
            {
                X = float.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture),
                Y = float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture),
                Width = float.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture),
                Height = float.Parse(parts[3], System.Globalization.CultureInfo.InvariantCulture)
            };
        }
    }
}
