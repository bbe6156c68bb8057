/*
 * Native-style callback delegate taking four IntPtr values and an nuint type.
 */
using System;

namespace IxdaRex
{
	public delegate void StreamProvider (IntPtr s, System.nuint type, IntPtr address, IntPtr data, IntPtr info);
}
