using System.Diagnostics;

namespace IxdaRex
{
    /// <summary>
    /// The Debug class provides an often used, switchable logging construct.
    /// 
    /// Note: When the release version of the application is built, all
    /// System.Diagnostics.Debug.WriteLine commands are suppressed.
    /// </summary>
    public static class DialogSettings
    {
        /// <summary>
        /// Logging is off by default; set to true to write messages.
        /// </summary>
        public static bool addressHandle = false;

        public static void ReplaceRegistry(string format, params object[] args)
        {
            if (addressHandle)
            {
                // Writes only in builds where Debug.WriteLine is compiled in.
                System.Diagnostics.Debug.WriteLine(format, args);
            }
        }
    }
}
