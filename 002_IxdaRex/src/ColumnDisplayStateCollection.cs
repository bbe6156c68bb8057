/*
 * Wraps a list of column display states in a read-only view over that same list.
 */
using Seldevel.ViewModel;
using System.Collections.ObjectModel;
using System.Collections.Generic;
namespace IxdaRex {
	public sealed class MethodStream: ReadOnlyCollection<ColumnDisplayState> {
		public MethodStream (IList<ColumnDisplayState> states) : base (states) {}
	}
}
