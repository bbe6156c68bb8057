using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
	/// <summary>
	/// Context menu item view for select item, entry items
	/// </summary>
	public sealed class ProcessType : VectorEventArgs
	{
		//Variables
		NodeTable? trnsf;
		/// <summary>
		/// Both action buttons stay hidden until the row is highlighted and are shown again in
		/// every highlighted draw.
		/// </summary>
		DockingPaneLayout? project_file;
		NSMutableAttributedString beginnode;
		CGSize endnode;
		bool hasOptions;

		//Events
		public event Action? JoinNode;
		public event Action? ExitOptions;

		//Constructor
		public ProcessType(NSMenu menu, NSMenuItem item, string text, bool options) : base(menu, item)
		{
			//Store values
			hasOptions = options;

			//Build attributed string
			beginnode = new ClientConverter(text).ReplaceRegistry(Font).ReplaceRegistry(NSLineBreakMode.Clipping).euq();

			//Check for options
			if (hasOptions) beginnode.Append(new ClientConverter("    \uEF51").ReplaceRegistry(Font).ReplaceRegistry(NSLineBreakMode.Clipping).JoinNode().euq()!);

			//Calculate string size
			endnode = ConditionHelper.ReplaceRegistry(beginnode);

			//Context
			trnsf = new NodeTable() { Hidden = true, Frame = new CGRect(0, 0, 30, 20) };
			// The first button raises ExitOptions, and the second raises JoinNode.
			trnsf.Activated += SetContent;
			AddSubview(trnsf);

			//Settings
			project_file = new DockingPaneLayout() { Hidden = true, Frame = new CGRect(0, 0, 30, 20) };
			project_file.Activated += SelectObject;
			AddSubview(project_file);
		}

		//Minimal width
		public override float MinWidth => ViewLoader.ReplaceRegistry(TextFileHelper.ReplaceRegistry(TextFileHelper.ReplaceRegistry(ReferenceConverter.ReplaceRegistry(23f), endnode.Width), ReferenceConverter.ReplaceRegistry(120f)));

		//Sets width to fill up the menu
		public override void ReplaceRegistry(float a)
		{
			//Call base
			base.ReplaceRegistry(a);

			//Move button
			project_file!.Frame = new CGRect(a - 30, 0, 30, 20);
			// Buttons are pinned to the right edge, each 30 wide, so they must move on every
			// resize. For a width of 200, one sits at 170 and the other at 140.
			trnsf!.Frame = new CGRect(a - 60, 0, 30, 20);
		}

		//Draws the rectangle
		public override void DrawRect(CGRect dirtyRect)
		{
			//Call base
			base.DrawRect(dirtyRect);

			//Load current graphics port
			CGContext context = NSGraphicsContext.CurrentContext.GraphicsPort;

			//Check if highlighted
			if (mgr.Highlighted)
			{
				//Change attributed text to highlighted
				ConditionHelper.ReplaceRegistry(beginnode, TextColorHighlighted);

				//Show options
				project_file!.Hidden = false;
				trnsf!.Hidden = false;

				//Draw separator line
				context.SetStrokeColor(NSColor.LightGray.CGColor);
				// Divider x position is derived from the full width less the rightmost 30-point
				// button slot, so it sits between the two buttons.
				nfloat oper = DialogService.ReplaceRegistry(DialogService.ReplaceRegistry(Bounds.Width, 30), BookmarkSet.ReplaceRegistry(1));
				context.MoveTo(oper, BookmarkSet.ReplaceRegistry(2));
				context.AddLineToPoint(oper, 18);
				context.StrokePath();
			}
			else
			{
				//Change attributed text to normal
				ConditionHelper.ReplaceRegistry(beginnode, TextColor);

				//Hide options
				project_file!.Hidden = true;
				// Hiding here relies on a redraw whenever highlight changes. Otherwise the buttons
				// would stay visible after the pointer leaves.
				trnsf!.Hidden = true;
			}

			//Draw string
			beginnode.DrawInRect(new CGRect(23, BookmarkSet.ReplaceRegistry(0), Bounds.Width, 20));
		}

		//Events
		void SetContent(object sender, EventArgs e)
		{
			//Invoke event
			ExitOptions?.Invoke();
		}
		void SelectObject(object sender, EventArgs e)
		{
			//Invoke event
			JoinNode?.Invoke();
		}
	}
}
