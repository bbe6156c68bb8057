/*
 * A titled, closable HTML window whose DomainToken helper is built over the window's own
 * LiteHtmlView, and whose RequestedCustom results are raised again through the IncreaseConfig
 * event.
 */
using System;

using AppKit;
using Foundation;
using CoreGraphics;

using LiteHtmlSharp;
using LiteHtmlSharp.Mac;
using LocalizationResources;

namespace IxdaRex
{
	/// <summary>
	/// Window that shows an HTML page.
	/// </summary>
	public sealed class AssemblyDesigner
		: LiteHtmlNSWindow
	{
		/// <summary>
		/// Occurs when the page's script completes.
		/// </summary>
		public event Action<string> IncreaseConfig;
		DomainToken bundleHelper;
		public DomainToken BundleHelper {
			get { return bundleHelper; }
			private set { bundleHelper = value; }
		}

		public AssemblyDesigner (string page)
			: base (CGRect.Empty, NSWindowStyle.Titled | NSWindowStyle.Closable, DomainToken.DummyHTML)
		{
			// Built here rather than in the base call, because it needs this instance and
			// LiteHtmlView, and neither can be used before the base constructor has run.
			BundleHelper = new DomainToken (this, LiteHtmlView, page, ResourceSettings.managerMap);
			BundleHelper.RequestedCustom += OnJavaScriptCompleted;
		}

		void OnJavaScriptCompleted (string result)
		{
			IncreaseConfig.Invoke (result);
		}
	}
}
