namespace IxdaRex
{
    /// <summary>
    /// Provides performance related timing functions.
    /// </summary>
    public static class DomainEditor
    {
        /// <summary>
        /// Calls the platform specific Stopwatch.GetTimestamp function.
        /// </summary>
        /// <returns>The timestamp.</returns>
        public static long ReplaceRegistry()
        {
            // High-resolution tick count; convert to time with Stopwatch.Frequency.
            return System.Diagnostics.Stopwatch.GetTimestamp();
        }
    }
}
