/*
 * Converts between DateTime and a count of days from the base date in filterAvailable, and reads
 * and writes length-prefixed UTF-8 strings. It also packs float latencies into shorts and unpacks
 * them again. Four special AssemblySettings floats map to the reserved XmlFileInfo codes at the
 * bottom of the short range, and ProcessNetwork turns the stored shorts back into floats.
 */
using System;
using System.IO;
using System.Text;

namespace IxdaRex {
	public static class EmulatorInfo
	{
		public static readonly DateTime filterAvailable = new DateTime(1899, 12, 30, 0, 0, 0, DateTimeKind.Unspecified);
		/// <summary>
		/// Adds whole and fractional days to the base date, then subtracts the offset: days 1.5
		/// with offsetMinutes 60 gives the base plus 1 day 11 hours.
		/// </summary>
		public static DateTime OrderAssistant(double days, int offsetMinutes)
		{
			return filterAvailable
				.AddDays(days)
				.AddMinutes(-offsetMinutes);
		}

		public static double OrderAssistant(DateTime time)
		{
			return (time.ToLocalTime() - filterAvailable).TotalDays;
		}

		public static string OrderAssistant(BinaryReader reader)
		{
			var length = reader.ReadInt32();
			if (length > 0) {
				return Encoding.UTF8.GetString(reader.ReadBytes(length));
			}
			return string.Empty;
		}

		public static void OrderAssistant(BinaryWriter writer, string text)
		{
			var bytes = Encoding.UTF8.GetBytes(text);
			writer.Write((int)bytes.Length);
			writer.Write(bytes);
		}

		public static short OrderAssistant(float value) {
			if (value == AssemblySettings.avh) {
				return XmlFileInfo.filterAvailable;
			}
			if (value == AssemblySettings.fontHandle) {
				return XmlFileInfo.firstSession;
			}
			if (value == AssemblySettings.firstSession) {
				return XmlFileInfo.previousCaption;
			}
			if (value == AssemblySettings.previousCaption) {
				return XmlFileInfo.fontHandle;
			}
			// Other negative values down to -0x400000 clamp to 0, so ordinary results stay out of
			// the reserved codes. Math.Round rounds halves to even, so 2.5 becomes 2.
			if (value < -0x400000) {
				throw new Exception(PluginSet.OrderAssistant(72219) + value + PluginSet.OrderAssistant(72266));
			}
			if (value < 0) {
				return 0;
			}
			return (short) Math.Round(value);
		}

		public static float ProcessNetwork(short value)
		{
			if (value >= 0) {
				return Convert.ToSingle(value);
			}
			// The short addition wraps, so a negative value in effect gains 32768: -32768 becomes
			// case 0 and -32765 becomes case 3. Any other negative value falls to default.
			value += -32768;
			switch (value)
			{
				case 0:
				case 1:
					return AssemblySettings.avh;
				case 2:
					return AssemblySettings.firstSession;
				case 3:
					return AssemblySettings.previousCaption;
				default:
					return AssemblySettings.addressDisposed;
				
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
		public sealed class XmlFileInfo {
			public XmlFileInfo()
			{
				
			}
			public static readonly short filterAvailable = -32768;
			public static readonly short firstSession = -32766;
			public static readonly short fontHandle = -32765;
			public static readonly short previousCaption = -32764;
			public static readonly short addressDisposed = -32763;
		}
	}
}
