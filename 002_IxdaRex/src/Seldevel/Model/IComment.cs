using System;
using Remoting;

namespace Seldevel.Model
{
    /// <summary>
    /// A comment stored for a point in time.
    /// </summary>
    [Contract(1)]
    public interface IComment
    {
        /// <summary>
        /// The database ID of the comment.
        /// </summary>
        [Member(1)]
        int ID                { get; set; }

        /// <summary>
        /// The point in time the comment is attached to.
        /// </summary>
        [Member(2)]
        DateTime Date         { get; set; }

        /// <summary>
        /// The comment text.
        /// </summary>
        [Member(3)]
        string Contents       { get; set; }
    }
}
