using Remoting;

namespace Seldevel.Model
{
    /// <summary>
    /// Used to denote different kinds of status messages used when updating
    /// a comment in the database.
    /// </summary>
    [Contract(1)]
    public enum CommentAction
    {
        /// <summary>
        /// No change to the comment. As the first member it has the value 0.
        /// </summary>
        None,
        /// <summary>
        /// The existing comment was changed.
        /// </summary>
        Update,
        /// <summary>
        /// A new comment was added.
        /// </summary>
        Create,
        /// <summary>
        /// The comment was removed.
        /// </summary>
        Delete
    }
}
