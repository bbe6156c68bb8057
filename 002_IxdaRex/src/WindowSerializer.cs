/*
 * Contract that runs caller code against a connection of type A, which must implement
 * IDbConnection. Each callback is handed the connection, either as an Action that returns nothing
 * or as a Func whose T0 result is passed back to the caller. ExitOptions comes in both forms as
 * overloads, while ReplaceRegistry has only the Func form.
 */
using Seldevel.Persistence;

namespace IxdaRex {
	public interface WindowSerializer<A> where A : System.Data.IDbConnection {
		[System.Obsolete("For legacy code only. We should be returning a value immediately from a read, not manipulating state while the connection is open.")]
		void JoinNode(System.Action<A> p0);
		void ExitOptions(System.Action<A> p0);
		T0 ExitOptions<T0>(System.Func<A, T0> p0);
		T0 ReplaceRegistry<T0>(System.Func<A, T0> p0);
	}
}
