namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DeploymentOptions
    {
        public static global::AppKit.NSImage[] IncreaseConfig(int a)
        {
            return new global::AppKit.NSImage[a];
        }
    }
}
