/*
 * WebKit UI delegate that replaces the web view's context menu with the array held in
 * AssistantProvider.managerMap and returns empty masks for drag source and drag destination
 * actions. Each override passes caught exceptions to ProcessSite.Instance.IncreaseConfig and then
 * returns the default value.
 */
using AppKit;
using WebKit;
using Foundation;
using CoreGraphics;
using System;

namespace IxdaRex
{
	/// <summary>
	/// Web UI delegate
	/// </summary>
	public sealed class ContextScope : WebUIDelegate
	{
		public ContextScope() : base() { }

		public override NSMenuItem[] UIGetContextMenuItems(WebView sender, NSDictionary forElement, NSMenuItem[] defaultMenuItems)
		{
			var menuItems = default(NSMenuItem[]);

			try
			{
				// The defaultMenuItems that WebKit offers are ignored, and whatever the static
				// field holds is returned as it is.
				menuItems = AssistantProvider.managerMap;
			}

			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}

			return menuItems;
		}

		public override NSEventModifierMask UIDragSourceActionMask(WebView webView, CGPoint point)
		{
			var result = default(NSEventModifierMask);

			try
			{
				// Zero has no action bits set, so no drag source action is offered at any point.
				result = 0;
			}

			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}

			return result;
		}

		public override NSEventModifierMask UIGetDragDestinationActionMask(WebView webView, NSDraggingInfo draggingInfo)
		{
			var result = default(NSEventModifierMask);

			try
			{
				result = 0;
			}

			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}

			return result;
		}
	} /* ContextScope */
} /* IxdaRex */
