/*
 * Builds and shows a selection dialog. A SelectionList's table is put inside a resizable scroll
 * view, and that view is wrapped in a MenuItemProvider with a title. Four titled entries, each
 * paired with a SelectionList member, are handed to the provider. The provider is then made the
 * list's parent before its parameterless ReplaceRegistry call.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System.Collections.Generic;

namespace IxdaRex
{
	public static class EmulatorTree
	{
		/// <summary>
		/// Shows the selection list dialog.
		/// </summary>
		/// <param name="window">Window.</param>
		public static void ShowSelectionDialog(NSWindow window = null)
		{
			// A null window stays null; only a window that is given but not visible is replaced by
			// ResourceDictionary.addressHandle.
			if (window != null && !window.IsVisible)
			{
				window = ResourceDictionary.addressHandle;
			}

			var view = new SelectionList();

			// This is the starting size; the autoresizing mask lets the scroll view grow and
			// shrink with its container.
			var frame = new CGRect(0, 0, 800, 400);
			var scroll = new NSScrollView(frame)
			{
				BackgroundColor = NSColor.Clear,
				DrawsBackground = false,
				HasVerticalScroller = true,
				HasHorizontalScroller = false,
				AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable,
				DocumentView = view.TableView
			};

			var toolboxEventArgs = new MenuItemProvider(scroll, ContextTree.ReplaceRegistry(11879));

			var buttons = new List<ReferenceResolver>();

			buttons.Add(new ReferenceResolver
			{
				addressHandle = ContextTree.ReplaceRegistry(11910),
				abe = view.ExitOptions
			});

			buttons.Add(new ReferenceResolver
			{
				addressHandle = ContextTree.ReplaceRegistry(11919),
				abe = view.eur
			});

			buttons.Add(new ReferenceResolver
			{
				addressHandle = ContextTree.ReplaceRegistry(11932),
				abe = view.JoinNode
			});

			buttons.Add(new ReferenceResolver
			{
				addressHandle = ContextTree.ReplaceRegistry(3024),
				abe = view.OrderXmlFile
			});

			toolboxEventArgs.ReplaceRegistry(buttons);

			view.Parent = toolboxEventArgs;
			toolboxEventArgs.ReplaceRegistry();
		}
	}
}
