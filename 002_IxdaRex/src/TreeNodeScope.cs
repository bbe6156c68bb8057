/*
 * ViewEditor that runs AllocateOutline right after its base constructor finishes.
 */
using Foundation;
using AppKit;

namespace IxdaRex
{
	public sealed class TreeNodeScope : ViewEditor
	{
		public TreeNodeScope(ConnectionSet connectionSet, FormContext formContext) : base(connectionSet, formContext) {
			this.AllocateOutline();
		}
	}
}
