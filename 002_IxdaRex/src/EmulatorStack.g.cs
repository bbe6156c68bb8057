namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class EmulatorStack
    {
        public static Newtonsoft.Json.Linq.JObject IncreaseConfig(object a)
        {
            return ((Newtonsoft.Json.Linq.JObject)a);
        }
    }
}
