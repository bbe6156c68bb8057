namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ConditionEventArgs
    {
        public static global::MetaUI.MetaSettings IncreaseConfig(object a)
        {
            return (a as global::MetaUI.MetaSettings);
        }
    }
}
