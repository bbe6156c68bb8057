namespace IxdaRex
{
    using System.Collections.Generic;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ConditionLoader
    {
        public static global::System.Collections.Generic.IDictionary<string, object> IncreaseConfig(object a)
        {
            return (a as global::System.Collections.Generic.IDictionary<string, object>);
        }
    }
}
