/*
 * Static slot for one Task; null until assigned.
 */
using System.Threading.Tasks;

namespace IxdaRex
{
	internal sealed class SymbolToken
	{
		internal static Task managerMap;
	}
}
