using System;
using System.Linq;
using AppKit;
using Seldevel.Model;

namespace IxdaRex
{
	/// <summary>
	/// The "show on summary" submenu of a row's context menu. It is rebuilt each time it opens,
	/// with one item per summary other than the all-targets one; picking a summary adds the hosts
	/// of the selected rows to it.
	/// </summary>
	public sealed class NetworkQueue : NSMenu
	{
		readonly TemplateInvoker selectedRows;
		readonly IconSet menuDelegate;

		public NetworkQueue(TemplateInvoker selectedRows)
		{
			this.selectedRows = selectedRows;
			menuDelegate = new IconSet(Rebuild);
			Delegate = menuDelegate;
		}

		void Rebuild()
		{
			RemoveAllItems();
			foreach (ISummaryDetails details in ComponentEditor.PingServer.GetAllSummaryDetails().Where(a => !a.IsAllTargets))
			{
				var item = new NSMenuItem(details.Name);
				item.Activated += (sender, e) =>
				{
					try
					{
						ISummary summary = ComponentEditor.PingServer.FindSummaryByUniqueID(details.UniqueID);
						if (summary == null)
						{
							return;
						}
						foreach (BitmapInfo row in selectedRows())
						{
							if (row.Backing != null && row.Backing.Collector != null)
							{
								summary.AddHost(row.Backing.Collector.CollectorId, row.Backing.Host.HostID);
							}
						}
					}
					catch (Exception ex)
					{
						ProcessSite.Instance.IncreaseConfig(ex);
					}
				};
				AddItem(item);
			}
		}
	}
}
