/*
 * Static slot for a list of IComment, the same type ICollector.GetComments returns.
 */
using System.Collections.Generic;
using AppKit;
using Seldevel.Model;

namespace IxdaRex
{
	internal sealed class WindowEditor
	{
		internal static List<IComment> managerMap;
	}
}
