/*
 * Clears the referenced nullable CancellationToken to null, so its HasValue becomes false.
 */
using System.Threading;

namespace IxdaRex
{
	internal sealed class DirectoryTable
	{
		internal static void OrderAssistant(ref CancellationToken? token)
		{
			token = default(CancellationToken?);
		}
	}
}
