namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DatabaseOptions
    {
        public static global::IxdaRex.SymbolContext[] IncreaseConfig(int a)
        {
            return new global::IxdaRex.SymbolContext[a];
        }
    }
}
