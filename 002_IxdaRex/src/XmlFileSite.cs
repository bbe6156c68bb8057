/*
 * Delegate receiving a single Exception e; returns nothing.
 */
using System;

namespace IxdaRex
{
	public delegate void XmlFileSite (Exception e);
}
