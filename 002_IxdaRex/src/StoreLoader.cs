/*
 * Declares a callback that takes one ISummaryChangedEventArgs and returns nothing.
 */
namespace IxdaRex
{
	public delegate void StoreLoader( Seldevel.Model.ISummaryChangedEventArgs args );
}
