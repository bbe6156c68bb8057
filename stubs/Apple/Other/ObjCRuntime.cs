// Stand-in for Xamarin.Mac's ObjCRuntime (Selector, Class, MonoPInvokeCallbackAttribute) of the
// Apple frameworks (host; draws nothing). A selector and a class are known by name.
using System;

namespace ObjCRuntime
{
	public class Selector
	{
		public Selector (string name) { Name = name; }

		public string Name { get; }
	}

	public class Class
	{
		public Class (string name) { Name = name; }

		public string Name { get; }
	}

	[AttributeUsage (AttributeTargets.Method)]
	public sealed class MonoPInvokeCallbackAttribute : Attribute
	{
		public MonoPInvokeCallbackAttribute (Type t) { DelegateType = t; }

		public Type DelegateType { get; }
	}
}
