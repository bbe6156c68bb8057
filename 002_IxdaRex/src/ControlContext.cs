/*
 * Casts value to an Action taking a ControlHtmlElement and a ControlElementPosition; null passes
 * through, and a mismatch throws InvalidCastException.
 */
using System;
using Seldevel.ScriptedDOMPage;

namespace IxdaRex
{
	internal sealed class ControlContext
	{

		internal static Action<ControlHtmlElement, ControlElementPosition> UncheckView( object value )
		{
			return (Action<ControlHtmlElement, ControlElementPosition>)value;
		}
	}
}
