/*
 * Casts value to an Action taking a RangeControlHtmlElement and a float; null passes through.
 */
using System;
using Seldevel.ScriptedDOMPage;

namespace IxdaRex
{
	internal sealed class EmulatorProvider
	{

		internal static Action<RangeControlHtmlElement, float> UncheckView( object value )
		{
			return (Action<RangeControlHtmlElement, float>)value;
		}
	}
}
