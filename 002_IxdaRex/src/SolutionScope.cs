/*
 * Delegate receiving an IHost and an int hop; returns nothing.
 */
using Seldevel.Model;

namespace IxdaRex
{
	public delegate void SolutionScope (IHost host, int hop);
}
