namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ControlOptions
    {
        public static void IncreaseConfig(ref global::System.Nullable<global::MetaUI.MemberInclusion> a)
        {
            a = new global::System.Nullable<global::MetaUI.MemberInclusion>();
        }
    }
}
