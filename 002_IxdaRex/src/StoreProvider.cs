/*
 * Handler signature for summary-changed event arguments, returning nothing.
 */
using Seldevel.Model;

namespace IxdaRex {
	public delegate void StoreProvider( ISummaryChangedEventArgs args );
}
