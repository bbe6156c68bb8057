namespace IxdaRex
{
    using System.Diagnostics;
    using System.Reflection;

    [DebuggerStepThrough()]
    internal sealed class ConfigSite
    {
        public static global::System.Reflection.MethodInfo IncreaseConfig(object a)
        {
            return ((global::System.Reflection.MethodInfo)a);
        }
    }
}
