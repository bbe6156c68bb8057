namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DirectoryConverter
    {
        public static global::IxdaRex.DomainType IncreaseConfig(object a)
        {
            return ((global::IxdaRex.DomainType)a);
        }
    }
}
