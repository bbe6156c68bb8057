/*
 * BuilderStream subclass whose CheckPlugin is backed by one static field shared by every instance.
 */
using AppKit;


namespace IxdaRex
{
	public sealed class NodeAttribute : BuilderStream
	{
		public NodeAttribute () : base (string.Empty, true)
		{
		}

		protected static DiskScope current = null;
		protected override DiskScope CheckPlugin {
			get { return current; }
			set { current = value; }
		}
	}
}
