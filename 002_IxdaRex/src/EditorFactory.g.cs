namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class EditorFactory
    {
        public static global::IxdaRex.WindowProvider IncreaseConfig(object a)
        {
            return ((global::IxdaRex.WindowProvider)a);
        }
    }
}
