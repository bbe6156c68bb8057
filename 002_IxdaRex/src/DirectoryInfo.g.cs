namespace IxdaRex
{
    using System;
    using System.Diagnostics;
    using System.IO;

    [DebuggerStepThrough()]
    internal sealed class DirectoryInfo
    {
        public static global::System.Action<global::IxdaRex.EditorScope> IncreaseConfig(object a)
        {
            return ((global::System.Action<global::IxdaRex.EditorScope>)a);
        }
    }
}
