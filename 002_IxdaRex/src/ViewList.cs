/*
 * Generic collection-change callback that receives the change action and the items it affected.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace IxdaRex {
	public delegate void ViewList<A>( NotifyCollectionChangedAction action, IList<A> items );
}
