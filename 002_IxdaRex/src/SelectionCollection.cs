/*
 * Declares an empty, sealed attribute class with no members.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Seldevel.Alerts;

namespace IxdaRex
{
	public sealed class SelectionCollection : Attribute
	{
	}
}
