/*
 * Three static helpers: one casts an object to ControlEventArgs, one joins three strings in order
 * with null counted as empty, and one casts an object to Action<NetworkService>.
 */
using System;

namespace IxdaRex
{
	internal sealed class ActionCollection
	{
		internal static ControlEventArgs OrderAssistant(object value)
		{
			return (ControlEventArgs)value;
		}
	}

	internal sealed class ActionEditor
	{
		internal static string OrderAssistant(string first, string second, string third)
		{
			return first + second + third;
		}
	}

	internal sealed class ActionHelper
	{
		internal static Action<NetworkService> OrderAssistant(object value)
		{
			return (Action<NetworkService>)value;
		}
	}
}
