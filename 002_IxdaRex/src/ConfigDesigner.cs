/*
 * A view with flipped coordinates that only stores a queue factory, a node designer and a
 * connection stack for subclasses. The handle constructor leaves all three null.
 */
using System;
using AppKit;
using Foundation;

namespace IxdaRex
{
	public class ConfigDesigner : NSView
	{
		public override bool IsFlipped {
			get {
				return true;
			}
		}
		
		protected NodeDesigner nodeDesigner;
		protected ConnectionStack connectionStack;
		protected QueueFactory queueFactory;
		
		public ConfigDesigner (QueueFactory queueFactory, NodeDesigner nodeDesigner, ConnectionStack connectionStack)
		{
			this.queueFactory = queueFactory;
			this.nodeDesigner = nodeDesigner;
			this.connectionStack = connectionStack;
		}

		public ConfigDesigner (IntPtr handle) : base (handle)
		{
		}
	}
}
