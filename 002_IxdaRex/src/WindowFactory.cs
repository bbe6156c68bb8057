/*
 * Static slot for one MailKit ITransferProgress; null until assigned.
 */
using MailKit;
using Seldevel.Alerts;

namespace IxdaRex
{
	internal sealed class WindowFactory
	{
		internal static ITransferProgress managerMap;
	}
}
