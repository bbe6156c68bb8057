/*
 * Delegate receiving the ISquad given as runningSquad; returns nothing.
 */
using Seldevel.Persistence;

namespace IxdaRex
{
	public delegate void XmlFileFactory (ISquad runningSquad);
}
