/*
 * Allocates a new Jint JsValue array of the requested length; a negative length throws.
 */
using Jint.Native;

namespace IxdaRex
{
	internal sealed class ActivatorContext
	{
		internal static Jint.Native.JsValue[] OrderAssistant(int length)
		{
			return new Jint.Native.JsValue[length];
		}
	}
}
