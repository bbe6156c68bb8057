using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IxdaRex
{
    /// <summary>
    /// Read-only collection of column display states.
    /// </summary>
    public sealed class TemplateQueue : ReadOnlyCollection<Seldevel.ViewModel.ColumnDisplayState> {
        /// <summary>
        /// The list is wrapped, not copied, so later changes to it show through this view.
        /// </summary>
        public TemplateQueue (IList<Seldevel.ViewModel.ColumnDisplayState> list) : base(list)
        {
        }
    }
}
