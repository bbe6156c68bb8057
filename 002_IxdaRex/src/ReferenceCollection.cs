using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace IxdaRex
{
    /// <summary>
    /// Describes a change to a summary item.
    /// </summary>
    public sealed class ReferenceCollection
    {
        #region Variables

        /// <summary>
        /// A plain mutable record with no validation. TargetItem stays null and Change holds the
        /// enum's zero value until each is assigned.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ServerEditor targetItem;

        /// <summary>
        /// The change type
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Seldevel.Model.SummaryChangeType change;

        #endregion

        #region Properties

        /// <summary>
        /// Get or Set the target item for the change
        /// </summary>
        public ServerEditor TargetItem
        {
            get { return this.targetItem; }
            set { this.targetItem = value; }
        }

        /// <summary>
        /// Gets or sets the type of change
        /// </summary>
        public Seldevel.Model.SummaryChangeType Change
        {
            get { return this.change; }
            set { this.change = value; }
        }

        #endregion
    }
}
