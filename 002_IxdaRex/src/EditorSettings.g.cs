namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class EditorSettings
    {
        public static global::IxdaRex.MenuItemTable IncreaseConfig(object a)
        {
            return ((global::IxdaRex.MenuItemTable)a);
        }
    }
}
