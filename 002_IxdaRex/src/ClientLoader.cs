/*
 * A float rectangle (X, Y, Width, Height) that can be written to comma-separated text and read
 * back from it. ToString and Parse use the same field order and the invariant culture, so the
 * output of one is valid input to the other.
 */
using System;
using System.Globalization;

namespace IxdaRex
{
    public sealed class ClientLoader
    {
        #region Constructors

        public ClientLoader()
        {
        }

        /// <summary>
        /// The parameterless constructor leaves all four values at 0.
        /// </summary>
        public ClientLoader(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        #endregion

        #region Members

        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }

        #region Methods

        /// <summary>
        /// The invariant culture always writes '.' as the decimal point, so no value contains the
        /// ',' separator: (1.5, 2, 3, 4) gives "1.5,2,3,4".
        /// </summary>
        public override string ToString()
        {
            var seperator = ",";
            var values = new string[] { X.ToString(CultureInfo.InvariantCulture), Y.ToString(CultureInfo.InvariantCulture), Width.ToString(CultureInfo.InvariantCulture), Height.ToString(CultureInfo.InvariantCulture) };

            return string.Join(seperator, values);
        }

        /// <summary>
        /// Parse ignores the instance it is called on and returns a new object. It needs at least
        /// four parts (fewer throws IndexOutOfRangeException) and ignores any extra parts, and
        /// float.Parse throws on text that is not a number.
        /// </summary>
        public ClientLoader Parse(string v)
        {
            var parts = v.Split(',');
            return new ClientLoader
            {
                X = float.Parse(parts[0], CultureInfo.InvariantCulture),
                Y = float.Parse(parts[1], CultureInfo.InvariantCulture),
                Width = float.Parse(parts[2], CultureInfo.InvariantCulture),
                Height = float.Parse(parts[3], CultureInfo.InvariantCulture)
            };
        }

        #endregion

        #endregion
    }
}
