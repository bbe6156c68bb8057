/*
 * Sealed attribute class with no properties and an empty constructor, so applying it carries no
 * data.
 */
using System;
namespace IxdaRex
{
	public sealed class OptionsEventArgs : Attribute
	{
			public OptionsEventArgs()
		    {
	    	}

	}
}
