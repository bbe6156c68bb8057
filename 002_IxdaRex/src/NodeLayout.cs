using CoreGraphics;
using AppKit;

/// <summary>
/// Contains classes for different kinds of NSView.
/// </summary>
namespace IxdaRex
{
	/// <summary>
	/// An NSView whose coordinates are measured top-down instead of bottom-top.
	/// Note that nested views are still measured with bottom-up coordinates.
	/// </summary>
	public sealed class NodeLayout : NSView
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="NodeLayout"/> class.
		/// </summary>
		public NodeLayout()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NodeLayout"/> class.
		/// </summary>
		public NodeLayout(CGRect frame)
			:base(frame){}

		/// <summary>
		/// Gets a value indicating whether coordinates are measured top-down (<c>true</c>) instead of bottom-top (<c>false</c>).
		/// </summary>
		public override bool IsFlipped { get { return true; }
		}
	}
}
