namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DomainInvoker
    {
        public static global::Seldevel.Model.IHostStatDef IncreaseConfig(object a)
        {
            return (a as global::Seldevel.Model.IHostStatDef);
        }
    }
}
