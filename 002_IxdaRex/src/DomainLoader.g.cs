namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DomainLoader
    {
        public static global::IxdaRex.MenuItemToken IncreaseConfig(object a)
        {
            return ((global::IxdaRex.MenuItemToken)a);
        }
    }
}
