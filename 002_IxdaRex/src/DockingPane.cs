using System;

namespace IxdaRex
{
	public sealed class DockingPane : Exception
	{
		/// <summary>
		/// The message is a hidden string; the caught error is kept as InnerException.
		/// </summary>
		public DockingPane(Exception inner)
		: base(BuilderResolver.IncreaseConfig(73987), inner)
		{
		}
	}
}
