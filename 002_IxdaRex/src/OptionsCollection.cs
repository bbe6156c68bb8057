/*
 * Holds one shared ISessionSnapshot array in a static field, null until assigned.
 */
using Seldevel.Persistence;

namespace IxdaRex
{
	internal sealed class OptionsCollection
	{

		internal static ISessionSnapshot[] urlHeader;
	}
}
