/*
 * A color that stores red, green and blue packed into one int as 0xRRGGBB, with alpha in a
 * separate byte. The RGB, float, hex and HSV factories all end in the constructor. The channel
 * properties read the int back by shifting it, and the float components divide each byte by 255.
 * Once an instance is created its values cannot change from outside the class.
 */
using System;
using System.Globalization;

namespace IxdaRex
{
    public sealed class ReferenceStack
    {
        #region Constructors

        /// <summary>
        /// The value is expected in 0xRRGGBB form; only bits 0 to 23 are read back, through Red,
        /// Green and Blue.
        /// </summary>
        public ReferenceStack(int value, byte alpha = 255)
        {
            Value = value;
            Alpha = alpha;
        }

        #endregion

        #region Members

        #region Color

        /// <summary>
        /// Each getter parses its hex string again and returns a new instance on every call.
        /// </summary>
        public static ReferenceStack PrimaryColor { get { return FromHex("3f51b5"); } }
        public static ReferenceStack LightGrayColor { get { return FromHex("CCCCCCFF"); } }
        public static ReferenceStack GrayColor { get { return FromHex("AAAAAAFF"); } }
        public static ReferenceStack AccentColor { get { return FromHex("a8567f"); } }
        public static ReferenceStack BrownColor { get { return FromHex("844F22"); } }
        public static ReferenceStack DarkCyanColor { get { return FromHex("003642"); } }
        public static ReferenceStack RedColor { get { return FromHex("CC0000"); } }

        #endregion

        #region Red Component

        /// <summary>
        /// Shifting by 16 and casting to byte keeps only bits 16 to 23; any higher bits are
        /// dropped.
        /// </summary>
        public byte Red => (byte)(Value >> 0x10);

        #endregion

        #region Green Component

        public byte Green => (byte)(Value >> 8);

        #endregion

        #region Blue Component

        public byte Blue => (byte)(Value >> 0);

        #endregion

        #region Alpha Component

        public byte Alpha { get; private set; }

        #endregion

        private int Value { get; set; }

        #region Red Component Color

        public float RedComponent => Red / 255.0f;

        #endregion

        #region Green Component Color

        public float GreenComponent => Green / 255.0f;

        #endregion

        #region Blue Component Color

        public float BlueComponent => Blue / 255.0f;

        #endregion

        #region Alpha Component Color

        public float AlphaComponent => Alpha / 255.0f;

        #endregion

        #region Methods

        /// <summary>
        /// Gives two uppercase hex digits per channel and leaves out alpha: red 10, green 255, blue
        /// 0 gives "0AFF00".
        /// </summary>
        public string Hex
        {
            get
            {
                var r = Red.ToString("X2");
                var g = Green.ToString("X2");
                var b = Blue.ToString("X2");

                return string.Join(string.Empty, r, g, b);
            }
        }

        public static ReferenceStack FromRgb(byte red, byte green, byte blue, byte alpha = 255)
        {
            // Each byte shifts into its own 8 bits, so the channels never overlap: FromRgb(1, 2,
            // 3) packs as 0x010203.
            return new ReferenceStack(red << 16 | green << 8 | blue << 0, alpha);
        }

        /// <summary>
        /// Each channel is scaled by 255 and truncated, not rounded: 0.5 gives 127.
        /// </summary>
        public static ReferenceStack FromRgbF(float red, float green, float blue, float alpha = 1.0f)
        {
            return FromRgb(
                (byte)(red * 255),
                (byte)(green * 255),
                (byte)(blue * 255),
                (byte)(alpha * 255));
        }

        public static ReferenceStack FromHex(string hex, float alpha = 1.0f)
        {
            // NumberStyles.HexNumber accepts hex digits only, so a "#" or "0x" prefix throws
            // FormatException.
            return new ReferenceStack(int.Parse(hex, NumberStyles.HexNumber), (byte)(alpha * 255));
        }

        /// <summary>
        /// Converts hue, saturation and a brightness value to RGB, with h measured in whole turns.
        /// The third argument becomes the largest channel.
        /// </summary>
        public static ReferenceStack FromHsv(float h, float s, float l, float alpha = 1.0f)
        {
            var r = 0;
            var g = 0;
            var b = 0;

            if (s == 0.0f)
            {
                // A gray: 0.25 gives (int)(63.75 + 0.5) = 64 in every channel.
                r = g = b = (int)(l * 255 + 0.5f);
            }
            else
            {
                // Only the fractional part of h is kept, so 1.25 acts as 0.25 and -0.25 acts as
                // 0.75. Multiplying by 6 gives the sector number 0 to 5, and f is the position
                // within that sector.
                var hue = (h - (float)Math.Floor(h)) * 6.0f;
                var f = hue - (float)Math.Floor(hue);
                var p = l * (1.0f - s);
                var q = l * (1.0f - s * f);
                var t = l * (1.0f - s * (1.0f - f));

                // The sector decides which channel gets l, p, q or t, and adding 0.5 rounds each
                // value. For h = 0.5, s = 1, l = 1 the sector is 3 with f = 0, which gives (0,
                // 255, 255).
                switch ((int)hue)
                {
                    case 0: r = (int)(l * 255 + 0.5f); g = (int)(t * 255 + 0.5f); b = (int)(p * 255 + 0.5f); break;
                    case 1: r = (int)(q * 255 + 0.5f); g = (int)(l * 255 + 0.5f); b = (int)(p * 255 + 0.5f); break;
                    case 2: r = (int)(p * 255 + 0.5f); g = (int)(l * 255 + 0.5f); b = (int)(t * 255 + 0.5f); break;
                    case 3: r = (int)(p * 255 + 0.5f); g = (int)(q * 255 + 0.5f); b = (int)(l * 255 + 0.5f); break;
                    case 4: r = (int)(t * 255 + 0.5f); g = (int)(p * 255 + 0.5f); b = (int)(l * 255 + 0.5f); break;
                    case 5: r = (int)(l * 255 + 0.5f); g = (int)(p * 255 + 0.5f); b = (int)(q * 255 + 0.5f); break;
                }
            }

            // Convert.ToByte throws OverflowException for a channel outside 0 to 255, as with l =
            // 1.1. Alpha instead uses a truncating cast.
            return FromRgb(Convert.ToByte(r), Convert.ToByte(g), Convert.ToByte(b), (byte)(alpha * 255));
        }

        #endregion
        #endregion
    }
}
