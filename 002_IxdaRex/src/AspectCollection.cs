/*
 * Declares a contract for running callbacks against a connection of type A, which must implement
 * IDbConnection. It also adds a helper that returns an ISquad array's length as nuint. A null
 * array makes that helper throw NullReferenceException.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Numerics;
using Seldevel.Persistence;

namespace IxdaRex
{
	public interface AspectType<A>
		where A : System.Data.IDbConnection
	{
		[Obsolete( "For legacy code only. We should be returning a value immediately from a read, not manipulating state while the connection is open." )]
		void RegisterFile( Action<A> uncheckedMethod );
		void OrderMenu( Action<A> uncheckedMethod );
		T OrderMenu<T>( Func<A, T> uncheckedMethod );
		T UncheckView<T>( Func<A, T> checkedMethod );
	}

	internal sealed class AspectResolver
	{

		internal static nuint UncheckView( ISquad[] items )
		{
			return (nuint)items.Length;
		}
	}
}
