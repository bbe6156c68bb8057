/*
 * Contract with a read-only SessionDbId, a JoinNode query over a time range, and a parameterless
 * ReplaceRegistry.
 */
using System;
using System.Collections.Generic;

namespace IxdaRex {
	public interface NodeCollection {
		int SessionDbId { get; }
        List<ComponentInvoker> JoinNode(int p0, DateTime p1, DateTime p2);
        void ReplaceRegistry();
	}
}
