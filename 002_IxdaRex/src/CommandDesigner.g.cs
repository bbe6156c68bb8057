namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class CommandDesigner
    {
        public static global::IxdaRex.TemplateConverter IncreaseConfig(object a)
        {
            return ((global::IxdaRex.TemplateConverter)a);
        }
    }
}
