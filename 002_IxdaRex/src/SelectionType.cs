/*
 * Enum marked Flags whose members take sequential values from None 0 to AlertLog 6. With these
 * values, Custom | Builtin equals 3, which is the value of AlertType.
 */
using System;
using System.Collections.Concurrent;
using Newtonsoft.Json.Linq;
using ScreenService;
using Seldevel.Alerts;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;
using System.Dynamic;

namespace IxdaRex
{
	[Flags]
	internal enum SelectionType
	{
		None = 0,
		Custom = 1,
		Builtin = 2,
		AlertType = 3,
		AlertTypes = 4,
		AlertConfigurations = 5,
		AlertLog = 6
	}
}
