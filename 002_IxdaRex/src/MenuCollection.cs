/*
 * Contract whose JoinNode takes two ints and a DateTime pair and returns ComponentInvoker items.
 */
using System.Collections.Generic;

namespace IxdaRex {
	public interface MenuCollection {
		List<ComponentInvoker> JoinNode(int p0, int p1, System.DateTime p2, System.DateTime p3);
	}
}
