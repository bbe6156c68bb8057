using System;

namespace IxdaRex
{
	public sealed class DockingPane : Exception
	{
		/// <summary>
		/// The message comes from ContextTree; the caught error is kept as InnerException.
		/// </summary>
		public DockingPane(Exception inner)
		: base(ContextTree.ReplaceRegistry(73987), inner)
		{
		}
	}
}
