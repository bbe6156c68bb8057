/*
 * Enum with General = 0 and Warning implicitly 1.
 */
using Foundation;
using Seldevel.Alerts;
using Seldevel.Common;
using Seldevel.Controller;
using Enum = System.Enum;

namespace IxdaRex
{
	public enum StoreConverter
	{
		General = 0,
		Warning
	}
}
