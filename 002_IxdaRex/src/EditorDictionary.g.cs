namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class EditorDictionary
    {
        public static global::IxdaRex.WindowSite IncreaseConfig(object a)
        {
            return (a as global::IxdaRex.WindowSite);
        }
    }
}
