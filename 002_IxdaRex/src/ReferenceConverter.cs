/*
 * Delegate receiving an ILicense from Seldevel.Licensing; returns nothing.
 */
using Seldevel.Licensing;

namespace IxdaRex
{
	public delegate void ReferenceConverter (ILicense license);
}
