/*
 * Casts an object to TemplateDesigner; a wrong runtime type throws InvalidCastException.
 */
namespace IxdaRex
{
    internal sealed class IconEditor
    {
        internal static TemplateDesigner IncreaseConfig(object value)
        {
            return (TemplateDesigner)value;
        }
    }
}
