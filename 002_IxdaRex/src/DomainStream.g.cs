namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DomainStream
    {
        public static global::IxdaRex.TemplateHelper IncreaseConfig(object a)
        {
            return ((global::IxdaRex.TemplateHelper)a);
        }
    }
}
