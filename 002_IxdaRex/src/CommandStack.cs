/*
 * Casts an object to Action<ConfigLayout>; null passes through and mismatched delegates throw.
 */
using System;

namespace IxdaRex
{
	internal sealed class CommandStack
	{
		internal static Action<ConfigLayout> OrderAssistant(object value)
		{
			return (Action<ConfigLayout>)value;
		}
	}
}
