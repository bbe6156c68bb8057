/*
 * Ordering attributes read by AssistantService. Each records, through CallerLineNumber, the source
 * line of its use as Order, so sorting follows declaration order within one file. An explicit
 * argument replaces that number.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace IxdaRex
{
	abstract class SymbolResolver : Attribute
	{
		protected SymbolResolver()
		{  }

		public virtual int Order { get; set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	sealed class WindowContext : SymbolResolver
	{
		public WindowContext([CallerLineNumber] int lineNumber = 0)
		{
			Order = lineNumber;
		}

		public override int Order { get; set;}
	}

	[AttributeUsage(AttributeTargets.Property)]
	sealed class MenuItemStack : SymbolResolver
	{
		public MenuItemStack([CallerLineNumber] int lineNumber = 0)
		{
			Order = lineNumber;
		}

		public override int Order { get; set;}
	}

	[AttributeUsage(AttributeTargets.Property)]
	sealed class FunctionType : SymbolResolver
	{
		public FunctionType([CallerLineNumber] int lineNumber = 0)
		{
			Order = lineNumber;
		}

		public override int Order { get; set;}
	}
}
