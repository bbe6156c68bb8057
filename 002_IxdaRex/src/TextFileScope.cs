/*
 * Delegate receiving an Exception and the related collector ID string.
 */
using Seldevel.Model;
using System;

namespace IxdaRex
{
	public delegate void TextFileScope (Exception exception, string collectorID);
}
