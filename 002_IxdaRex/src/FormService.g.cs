namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class FormService
    {
        public static global::System.RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(global::IxdaRex.MenuItemScope).TypeHandle;
        }
    }
}
