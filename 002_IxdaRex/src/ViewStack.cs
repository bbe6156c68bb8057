/*
 * Static slot for one AssemblyAttribute; null until assigned.
 */
using System.Net.Mail;
using AppKit;
using Foundation;

namespace IxdaRex
{
	internal sealed class ViewStack
	{
		internal static AssemblyAttribute managerMap;
	}
}
