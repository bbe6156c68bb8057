/*
 * Parameterless void delegate; any matching method or lambda converts to it.
 */
using Seldevel.Model;
using ScreenService;
using Seldevel.Common;

namespace IxdaRex
{
	public delegate void WindowSettings ();
}
