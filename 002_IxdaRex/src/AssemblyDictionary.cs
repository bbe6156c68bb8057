/*
 * A default instance has both urlHeader and aaj set to null.
 */
using System;

namespace IxdaRex
{
	public struct AssemblyDictionary
	{
		public string urlHeader;
		public Action aaj;
	}
}
