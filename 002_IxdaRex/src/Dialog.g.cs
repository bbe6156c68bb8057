namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class Dialog
    {
        public static Remoting.ServiceNotFoundException IncreaseConfig(object a)
        {
            return (a as global::Remoting.ServiceNotFoundException);
        }
    }
}
