/*
 * Shows the bundle's SystemState lines as a two-column ViewList that fills the given frame, with
 * both column headers looked up through BuilderResolver.
 */
using System;

using AppKit;
using Foundation;
using CoreGraphics;

using Seldevel.ExceptionManagement;

using LocalizationResources;
using System.Collections.Generic;
using System.Linq;

namespace IxdaRex
{
	public sealed class ComponentManager
		: NSView
	{
		ViewList detailsTable;

		public ComponentManager (CGRect frame, ExceptionBundle bundle)
			: base (frame)
		{
			// Each line is split at its first '=' only, so "Path=a=b" gives ["Path", "a=b"], and a
			// line with no '=' gives a one-element row.
			detailsTable = new ViewList (frame,
				new List <string> { BuilderResolver.IncreaseConfig(5580), BuilderResolver.IncreaseConfig(5603) },
				bundle.SystemState.Select (line => line.Split (new [] { '=' }, 2)));
			AddSubview (detailsTable);

			// Sets the first column's width, then lets the last column take up the rest of the
			// table width.
			detailsTable.IncreaseConfig [0].Width = WindowLayout.IncreaseConfig(130);
			detailsTable.Table.SizeLastColumnToFit ();
		}

		public override bool IsFlipped {
			get {
				bool result = default(bool);
				try {
					result = true;
				} catch (Exception ex) {
					ProcessSite.Instance.IncreaseConfig (ex);
				}
				return result;
			}
		}
	}
}
