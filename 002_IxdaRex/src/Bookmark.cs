/*
 * A fixed set of named colors, each created once when the class is first used and held in a static
 * readonly field, with no instance members. Every value comes from a ReferenceStack factory: hex
 * text, byte channels, float channels, HSV values, or one of ReferenceStack's built-in colors. The
 * fields initialize in order of declaration, and none of them reads another field of this class.
 */
namespace IxdaRex
{
    public sealed class Bookmark
    {
        /// <summary>
        /// FromHex reads the whole string as one hexadecimal integer and takes alpha only from its
        /// float argument, so every FromHex color here without a second argument gets the default
        /// alpha of 255.
        /// </summary>
        public static readonly ReferenceStack SpacingHeader = ReferenceStack.FromHex("F9F9F9FF");

        public static readonly ReferenceStack ToolbarDropdownSeparatorColor = ReferenceStack.FromHex("E9E9E9FF");

        public static readonly ReferenceStack GraphBottomAreaBackgroundColor = ReferenceStack.FromHex("F5F5F5FF");

        public static readonly ReferenceStack OutOfSequencePacketsColor = ReferenceStack.FromHex("3A3A3AFF");

        /// <summary>
        /// A six-digit string fills exactly the red, green and blue bytes; "FFFFFF" gives 255 in
        /// each channel.
        /// </summary>
        public static readonly ReferenceStack DarkLineColor = ReferenceStack.FromHex("FFFFFF");

        public static readonly ReferenceStack QuickToolbarArrowColor = ReferenceStack.FromHex("5a5a5aFF");

        public static readonly ReferenceStack LabelUnderlineColor = ReferenceStack.FromHex("AAAAAAFF");

        public static readonly ReferenceStack ToolbarDropdownArrowColorActiveColor = ReferenceStack.FromHex("007AFF");

        public static readonly ReferenceStack StatusBarBackgroundColor = ReferenceStack.FromHex("DDDDDDFF");

        public static readonly ReferenceStack StatusBarBorderColor = ReferenceStack.FromHex("CCCCCCFF");

        /// <summary>
        /// Float channels are scaled by 255 and truncated: alpha 0.8 gives 204 and red 1.0 gives
        /// 255.
        /// </summary>
        public static readonly ReferenceStack PacketLossColor = ReferenceStack.FromRgbF(1f, 0f, 0f, 0.8f);

        public static readonly ReferenceStack ColoredSleepColor = ReferenceStack.FromRgbF(0f, 0f, 1f, 0.8f);

        public static readonly ReferenceStack TunnelColor = ReferenceStack.FromRgbF(0.2f, 0.2f, 0.2f, 0.8f);

        public static readonly ReferenceStack ExploitRankingColor = ReferenceStack.FromHex("2b85ff");

        public static readonly ReferenceStack ClipboardDefaultColor = ReferenceStack.FromHex("5eb4de");

        /// <summary>
        /// With zero saturation FromHsv makes a gray from the third argument, rounded: 0.96 × 255 +
        /// 0.5 = 245.3, so each channel is 245.
        /// </summary>
        public static readonly ReferenceStack KeywordColor = ReferenceStack.FromHsv(0.0f, 0.0f, 0.96F);

        /// <summary>
        /// The alpha of 180 is passed as a byte, so it is used exactly, with no float scaling.
        /// </summary>
        public static readonly ReferenceStack Zero = ReferenceStack.FromRgb(28, 58, 14, 180);

        /// <summary>
        /// PrimaryColor builds a new object on every call; this field keeps the single instance
        /// that was created at type initialization.
        /// </summary>
        public static readonly ReferenceStack ConnectionColor = ReferenceStack.PrimaryColor;

        public static readonly ReferenceStack Black25 = ReferenceStack.FromRgb(112, 112, 117);

        public static readonly ReferenceStack CertificateColor = ReferenceStack.FromHex("00743F");

        public static readonly ReferenceStack ExternalColor = ReferenceStack.FromRgb(110, 0, 1);

        /// <summary>
        /// A gray of (int)(0.03 × 255 + 0.5) = 8 in each channel, with alpha (byte)(0.08 × 255) =
        /// 20.
        /// </summary>
        public static readonly ReferenceStack PrimeColor = ReferenceStack.FromHsv(0f, 0f, 0.03F, 0.08f);

        public static readonly ReferenceStack TransparentColor = ReferenceStack.FromHsv(0f, 0f, 0.03F, 0.21f);

        public static readonly ReferenceStack BookMarkColor = ReferenceStack.FromHsv(0f, 0f, 0.7f, 0.6f);

        public static readonly ReferenceStack TextFieldDelegateColor = ReferenceStack.AccentColor;

        public static readonly ReferenceStack BaseColor = ReferenceStack.FromHsv(0f, 0f, 0.1f);

        public static readonly ReferenceStack SeparatorColor = ReferenceStack.FromHsv(0f, 0f, 0.25f);

        /// <summary>
        /// These fields hold equal channel values but are separate objects, and ReferenceStack does
        /// not override Equals, so comparing two of them with == or Equals gives false.
        /// </summary>
        public static readonly ReferenceStack GraphColor1 = ReferenceStack.FromHsv(0f, 0f, 0.25f);

        public static readonly ReferenceStack CheckBoxesColor = ReferenceStack.FromHsv(0f, 0f, 0.25f);

        public static readonly ReferenceStack EquityColor = ReferenceStack.FromHsv(0f, 0f, 0.25f);

        public static readonly ReferenceStack GridLineColor = ReferenceStack.FromHsv(0f, 0f, 0.25f);

        public static readonly ReferenceStack CAGRColor = ReferenceStack.FromRgb(195, 0, 0);

        public static readonly ReferenceStack ErrorColor = ReferenceStack.FromRgb(195, 0, 0);

        public static readonly ReferenceStack TaxesColor = ReferenceStack.FromHsv(0f, 0f, 0.35f);

        public static readonly ReferenceStack AssetsColor = ReferenceStack.FromHsv(0f, 0f, 0.65f);

        /// <summary>
        /// Alpha 0.3 scales to 76.5, which truncates to 76.
        /// </summary>
        public static readonly ReferenceStack ShadowColor = ReferenceStack.FromHex("000000", 0.3F);

        public static readonly ReferenceStack MessageColor1 = ReferenceStack.FromHex("FAFAFA");

        public static readonly ReferenceStack StringColor = ReferenceStack.FromHex("EFEFEF");

        public static readonly ReferenceStack SpecialCharacterColor = ReferenceStack.FromHex("DEFFF0");

        public static readonly ReferenceStack StatusBarBackgroundColorPreview = ReferenceStack.FromRgb(254, 210, 206);

        public static readonly ReferenceStack TaskStatusBarBackgroundColor = ReferenceStack.FromRgb(255, 236, 207);

        public static readonly ReferenceStack GraphEndLabelLightColor = ReferenceStack.FromRgb(224, 240, 215);

        public static readonly ReferenceStack TaskOutputColor = ReferenceStack.FromRgb(255, 185, 185);
    }
}
