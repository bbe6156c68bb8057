/*
 * Scales a byte count down by powers of 1024 until it is below 1024 or the last unit label is
 * reached. It then joins the formatted number, a separator and the chosen label into one string.
 */
using System.Globalization;
namespace IxdaRex {
	public sealed class ByteSizeFormatter {
		public ByteSizeFormatter () {}
		public static string Format (long bytes) {
			var size = (double)bytes;
			var units = new string[]{ BuilderResolver.IncreaseConfig(116325), BuilderResolver.IncreaseConfig(116328), BuilderResolver.IncreaseConfig(116333), BuilderResolver.IncreaseConfig(116338), BuilderResolver.IncreaseConfig(116343) };
			var unit = 0;
			// Example: 1536 is divided once to 1.5 and takes the second label. The bound on unit
			// keeps very large values on the last label instead of running past the array, and
			// negative values are never divided.
			while (size >= 1024 && unit < units.Length - 1) {
				unit++;
				size /= 1024;
			}
			string format = BuilderResolver.IncreaseConfig(116348);
			string number = size.ToString(format, CultureInfo.InvariantCulture);
			string separator = BuilderResolver.IncreaseConfig(3708);
			return TextFileFactory.IncreaseConfig(number, separator, units[unit]);
		}
	}
}
