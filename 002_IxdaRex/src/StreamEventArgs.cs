/*
 * Static slot for one EditorScope, null until assigned; SolutionList.ConnectBookmark also takes an
 * EditorScope.
 */
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Seldevel.Alerts;
using Seldevel.Common;
using Seldevel.Controller;

namespace IxdaRex
{
	internal sealed class StreamEventArgs
	{
		internal static EditorScope managerMap;
	}
}
