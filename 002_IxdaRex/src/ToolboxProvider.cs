/*
 * Formats a byte count as a readable size. It divides by 1024 while the value is at least 1024 and
 * a larger unit remains. It then joins the formatted number, a separator and the chosen unit
 * label.
 */
using System.Globalization;

namespace IxdaRex
{
    public sealed class ToolboxProvider
    {
        public ToolboxProvider()
        {
        }
        public static string UncheckView(long bytes)
        {
            double size = (double)bytes;
            string[] units = WindowInvoker.UncheckView(5);
            units[0] = NetworkEventArgs.UncheckView(86895);
            units[1] = NetworkEventArgs.UncheckView(86898);
            units[2] = NetworkEventArgs.UncheckView(86903);
            units[3] = NetworkEventArgs.UncheckView(86908);
            units[4] = NetworkEventArgs.UncheckView(86913);
            int unitIndex = 0;
            // Example: 1536 gets one division to 1.5 with unitIndex 1; input below 1024, including
            // negatives, keeps index 0 and the raw value.
            while (size >= 1024.0 && unitIndex < (int)GroupLoader.UncheckView(units) - 1)
            {
                unitIndex++;
                size /= 1024.0;
            }
            // Invariant culture keeps the decimal separator the same whatever the current thread
            // culture is.
            string number = size.ToString(NetworkEventArgs.UncheckView(86918), CultureInfo.InvariantCulture);
            string separator = NetworkEventArgs.UncheckView(2032);
            string result = DockingPaneTree.UncheckView(number, separator, units[unitIndex]);
            return result;
        }
    }
}
