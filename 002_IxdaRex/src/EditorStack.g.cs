namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class EditorStack
    {
        public static global::IxdaRex.DialogList IncreaseConfig(object a)
        {
            return ((global::IxdaRex.DialogList)a);
        }
    }
}
