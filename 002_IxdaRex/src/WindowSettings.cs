using Seldevel.Model;
using ScreenService;
using Seldevel.Common.Implementations;
using Seldevel.Common;
using Seldevel.Model.Implementations;

namespace IxdaRex
{
	/// <summary>
	/// Handler that takes no arguments.
	/// </summary>
	public delegate void WindowSettings ();
}
