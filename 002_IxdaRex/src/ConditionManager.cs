/*
 * Casts value to RadioControlHtmlElement; null stays null, and a wrong type throws
 * InvalidCastException.
 */
namespace IxdaRex
{
	internal sealed class ConditionManager
	{
		internal static Seldevel.ScriptedDOMPage.RadioControlHtmlElement UncheckView( object value )
		{
			return (Seldevel.ScriptedDOMPage.RadioControlHtmlElement)value;
		}
	}
}
