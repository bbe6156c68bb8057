/*
 * Handler signature carrying a collector, a comment and the CommentAction applied to it.
 */
using Seldevel.Controller;
using Seldevel.Model;

namespace IxdaRex
{
	public delegate void ProcessEditor( ICollector collector, IComment comment, CommentAction cAction );
}
