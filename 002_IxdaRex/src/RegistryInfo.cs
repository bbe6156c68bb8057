/*
 * Log discards its format and arguments; Enabled is not read here.
 */
namespace IxdaRex
{
    public static class RegistryInfo
    {
        public static bool Enabled = false;
        public static void Log(string format, params object[] args){}
    }
}
