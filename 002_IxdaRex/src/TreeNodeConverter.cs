/*
 * Delegate receiving a FileDictionary state; returns nothing.
 */
using System.Dynamic;

namespace IxdaRex
{
	public delegate void TreeNodeConverter (FileDictionary state);
}
