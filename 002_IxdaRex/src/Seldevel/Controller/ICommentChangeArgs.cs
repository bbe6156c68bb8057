/*
 * Remoting payload pairing a changed IComment with the CommentAction applied to it.
 */
using Seldevel.Model;
using Remoting;

namespace Seldevel.Controller
{
    [Remoting.Contract(1)]
    public interface ICommentChangeArgs
    {
        [Remoting.Member(1)]
        IComment Comment { get; set; }
        [Remoting.Member(2)]
        CommentAction Action { get; set; }
    }
}
