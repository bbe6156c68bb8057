/*
 * Shows the bundle's SystemState as a two-column table in a flipped view. Each line is split at
 * its first '=' into at most two cells, the first column gets a fixed scaled width, and the last
 * column fills the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;
using Seldevel.ExceptionManagement;
using Seldevel.Text;

namespace IxdaRex
{
	public sealed class BuilderManager: NSView
	{
		private AssistantConverter table;

		public BuilderManager(CGRect frame, ExceptionBundle bundle) : base(frame)
		{
			table = new AssistantConverter (frame, new List<string> {ContextTree.ReplaceRegistry(3590), ContextTree.ReplaceRegistry(3613)},
				bundle.SystemState.Select(l => l.Split(new [] {'='}, 2)));
			AddSubview(table);
			table.ReplaceRegistry[0].Width = BookmarkSet.ReplaceRegistry(130);
			table.Table.SizeLastColumnToFit ();
		}

		public override bool IsFlipped {
			get { return true; }
		}
	}
}
