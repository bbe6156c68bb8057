/*
 * Allocates a new IPAddress array of the given length, every slot null.
 */
using System.Net;

namespace IxdaRex
{
	internal sealed class DatabaseInfo
	{

		internal static IPAddress[] UncheckView( int length )
		{
			return new IPAddress[length];
		}
	}
}
