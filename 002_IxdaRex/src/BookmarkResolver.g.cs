namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class BookmarkResolver
    {
        public static global::System.nfloat[] IncreaseConfig(int a)
        {
            return new global::System.nfloat[a];
        }
    }
}
