using System;
using AppKit;
using Foundation;

namespace IxdaRex
{
	/// <summary>
	/// Context dictionary control, handles opening a context dictionary menu on single click
	/// </summary>
	public sealed class ActivityDictionary : NSButton
	{
		//Variables
		NSTimer? visibility;
		/// <summary>
		/// Holds the first-click event so the delayed menu can be anchored to it; cleared once the
		/// timer fires.
		/// </summary>
		NSEvent? sendmsg;

		//Event raised on double click
		public event Action? ReplaceRegistry;

		//Constructor
		public ActivityDictionary()
		{
			//Set properties
			BezelStyle = NSBezelStyle.RegularSquare;
			// Without a border the button draws only its title or image, so it reads as a plain
			// clickable glyph.
			Bordered = false;

			//Setup button
			SetButtonType(NSButtonType.MomentaryChange);
		}

		//Accepts first responder for mouse click
		public override bool AcceptsFirstResponder() => true;

		//Swallow the button action
		public override bool SendAction(ObjCRuntime.Selector? theAction, NSObject theTarget) => true;

		//Timer for single click
		void OnClickTimer(NSTimer timer)
		{
			//Check if pending
			if (visibility is not null)
			{
				//Reset
				visibility = null;

				//Single click, show the context menu
				InvokeOnMainThread(ShowContextMenu);
			}

			//Reset
			sendmsg = null;
		}

		//Mouse down, for button gestures
		public override void MouseDown(NSEvent theEvent)
		{
			//Check if left click
			if(theEvent.ButtonNumber == 0)
			{
				//Context menu
				if (theEvent.ClickCount == 1)
				{
					//Store as pending to wait for double clicks
					visibility = NSTimer.CreateScheduledTimer(NSEvent.DoubleClickInterval, OnClickTimer);

					//Save event for triggering context menu
					sendmsg = theEvent;
				}
			}
			// A double click cancels the pending single click by nulling the timer field, so the
			// timer callback skips the menu. The timer itself still fires and only resets the
			// saved event.
			if (theEvent.ButtonNumber == 0 && theEvent.ClickCount == 2)
			{
				//Handle double click
				ReplaceRegistry?.Invoke();

				//Reset
				visibility = null;
			}
			// The base handler still runs for both click counts, so normal button tracking happens
			// even though the action is swallowed.
			base.MouseDown(theEvent);
		}

		//Resetting cursor rectangle
		public override void ResetCursorRects()
		{
			//Add cursor rectangle
			base.ResetCursorRects();

			//Add context menu cursor
			AddCursorRect(Bounds, NSCursor.ContextualMenuCursor);
		}

		//Shows menu, if invoked
		void ShowContextMenu() => NSMenu.PopUpContextMenu(Menu!, sendmsg!, this);
	}
}
