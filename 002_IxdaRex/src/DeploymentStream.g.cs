namespace IxdaRex
{
    using System.Diagnostics;
    using System.Dynamic;

    [DebuggerStepThrough()]
    internal sealed class DeploymentStream
    {
        public static global::System.Dynamic.ExpandoObject IncreaseConfig(object a)
        {
            return (a as global::System.Dynamic.ExpandoObject);
        }
    }
}
