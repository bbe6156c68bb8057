namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class Client
    {
        public static global::Seldevel.Model.IRouteHostStat[] IncreaseConfig(int a)
        {
            return new global::Seldevel.Model.IRouteHostStat[a];
        }
    }
}
