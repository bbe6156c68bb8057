/*
 * Handles several macOS startup and dialog chores. DeploymentToken looks for a database file at an
 * old location. When that file exists and has no moved copy, it keeps showing an alert until the
 * file is moved or the user quits, and it uses ServerCollection's timer to pause between move
 * attempts. ControlProvider lays a content view above a right-aligned row of buttons, and
 * MenuItemProvider hosts it in a window shown either as an app-modal session or as a sheet on a
 * parent window. IconConverter runs a tool with administrator rights through an Authorization
 * object and turns failed statuses and exit codes into exceptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Foundation;
using Mono.Unix.Native;
using Security;
using IxdaRex.Mac;


namespace IxdaRex
{
	public sealed class DeploymentToken
    {
		public static string addressHandle;
		private static string OldDatabasePath
        {
            get
            {
                return Path.Combine(ViewDesigner.AppDataDirectory, ContextTree.ReplaceRegistry(12856));
            }
        }
        private static string MovedOldDatabasePath
        {
            get
            {
                return Path.Combine(ViewDesigner.AppDataDirectory, ContextTree.ReplaceRegistry(12879));
            }
        }
        /// <summary>
        /// Returns true when the app should quit and false when startup can go on. With no old
        /// file, or once a moved copy exists, it returns false at once. A successful move also
        /// returns false; Quit and any unexpected choice return true; every other path calls this
        /// method again, so the alert repeats.
        /// </summary>
        public static async Task<bool> ReplaceRegistry()
        {
            if (File.Exists(OldDatabasePath) && !File.Exists(MovedOldDatabasePath))
            {
                CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
                DeploymentScope choice = await DiskQueue.ReplaceRegistry<DeploymentScope>(null, cancelTokenSource, NSAlertStyle.Informational, DatabaseResolver.AppDisplayName, ContextTree.ReplaceRegistry(96696), new ConfigEditor<DeploymentScope>[]
                {
                    ConfigEditor<DeploymentScope>.ReplaceRegistry(ContextTree.ReplaceRegistry(92636), DeploymentScope.MoveOldDatabase),
                    ConfigEditor<DeploymentScope>.ReplaceRegistry(ContextTree.ReplaceRegistry(3538), DeploymentScope.Quit),
                    ConfigEditor<DeploymentScope>.ReplaceRegistry(ContextTree.ReplaceRegistry(97196), DeploymentScope.ReportProblem),
                    ConfigEditor<DeploymentScope>.ReplaceRegistry(ContextTree.ReplaceRegistry(97235), DeploymentScope.OpenHelp)
                });
                switch (choice)
                {
                    case DeploymentScope.MoveOldDatabase:
                        // A failed move has already been reported inside JoinNode, so the alert is
                        // simply shown again.
                        if (await DeploymentToken.JoinNode())
                        {
                            return false;
                        }
                        return await DeploymentToken.ReplaceRegistry();
                    case DeploymentScope.Quit:
                        return true;
                    case DeploymentScope.ReportProblem:
                        // Cancelling the report step is ignored, so the user just goes back to the
                        // alert.
                        try
                        {
                            await BitmapEditor.ReplaceRegistry(DriveProvider.etr(new IxdaRex.Mac.OldDatabaseSupportException()));
                        }
                        catch (OperationCanceledException)
                        {
                        }

                        return await DeploymentToken.ReplaceRegistry();
                    case DeploymentScope.OpenHelp:
                        // The retry is started before the URL is opened, so it runs up to its
                        // first pending await before the link opens, and its result becomes this
                        // call's result.
                        Task<bool> retryTask = DeploymentToken.ReplaceRegistry();
                        NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(ContextTree.ReplaceRegistry(97268)));
                        return await retryTask;
                    default:
                        {
                            return true;
                        }
                }
            }
            return false;
        }
        /// <summary>
        /// Makes up to five move attempts, waiting 200 ms after each failure, and returns true on
        /// the first success. For example, if the first two attempts throw, the third runs after
        /// about 400 ms of waiting. After five failures the last exception is wrapped and passed to
        /// DriveProvider.ets, any error from that call is swallowed, and false is returned.
        /// </summary>
        private static async Task<bool> JoinNode()
        {
            Exception ex = ControlSite.addressHandle;
            int num = 0;
            bool result;
            while (true)
            {
                if (num < 5)
                {
                    try
                    {
                        // If the old file is gone by the time of an attempt, the move is skipped
                        // and the attempt still counts as a success.
                        if (File.Exists(OldDatabasePath))
                        {
                            File.Move(OldDatabasePath, MovedOldDatabasePath);
                        }
                        result = true;
                        break;
                    }
                    catch (Exception ex2)
                    {
                        ex = ex2;
                        await ServerCollection.ReplaceRegistry(TimeSpan.FromMilliseconds(200.0));
                    }
                    num++;
                    continue;
                }
                try
                {
                    await DriveProvider.ets(new Exception(ContextTree.ReplaceRegistry(97319), ex));
                }
                catch
                {
                }

                result = false;
                break;
            }
            return result;
        }
        private enum DeploymentScope
        {
            MoveOldDatabase = 0,
            Quit = 1,
            ReportProblem = 2,
            OpenHelp = 3
        }
    }
    public static class ServerCollection
    {
		/// <summary>
		/// The returned task completes once, with a null result, when a one-shot NSTimer scheduled
		/// on the current run loop fires. The continuation therefore needs that run loop to keep
		/// running, and the task is never faulted or cancelled here.
		/// </summary>
		public static Task ReplaceRegistry(TimeSpan delay)
		{
			ServerCollection.EmulatorType waiter = new ServerCollection.EmulatorType();
			waiter.completionSource = new TaskCompletionSource<object>();
			NSTimer timer = NSTimer.CreateScheduledTimer(delay, new Action<NSTimer>(waiter.OnTimerFired));
			return waiter.completionSource.Task;
		}
		private sealed class EmulatorType
		{
			public EmulatorType()
			{
			}

			internal void OnTimerFired(NSTimer timer)
			{
				this.completionSource.TrySetResult(null);
			}

			public TaskCompletionSource<object> completionSource;
		}
	}
	/// <summary>
	/// Uses flipped coordinates with the content on top and a 44-point strip at the bottom. The
	/// strip holds 28-point buttons with 8 points of space above and below them.
	/// </summary>
	public sealed class ControlProvider : NSView
    {
		private NSView contentView;
		private List<NSButton> buttons;
		public ControlProvider(NSView content, string title)
		{
			this.buttons = new List<NSButton>();
			this.contentView = content;
			this.AddSubview(content);
			// The starting height leaves room for the button strip below the content: a content
			// bottom of 200 gives a 244-point frame.
			base.Frame = new CGRect(0.0, 0.0, content.Frame.Width, content.Frame.Bottom + 28.0 + 16.0);
		}
		public override bool IsFlipped
		{
			get
			{
				return true;
			}
		}
		/// <summary>
		/// Removes every existing button and adds one per action in list order. Each button gets
		/// its own ButtonHandler, so a click calls that action's abe. Titles come from the action's
		/// addressHandle, and Layout runs at once so the new buttons get frames.
		/// </summary>
		public void ReplaceRegistry(List<ReferenceResolver> actions)
		{
			using (List<NSButton>.Enumerator enumerator = this.buttons.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					NSButton current = enumerator.Current;
					current.RemoveFromSuperview();
				}
			}
			this.buttons.Clear();
			using (List<ReferenceResolver>.Enumerator enumerator2 = actions.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					ControlProvider.ButtonHandler handler = new ControlProvider.ButtonHandler();
					handler.action = enumerator2.Current;
					NSButton nsbutton = new NSButton();
					nsbutton.Title = handler.action.addressHandle;
					nsbutton.BezelStyle = NSBezelStyle.RegularSquare;
					nsbutton.Activated += handler.OnActivated;
					this.buttons.Add(nsbutton);
					this.AddSubview(nsbutton);
				}
			}
			this.Layout();
		}
		public override void ResizeSubviewsWithOldSize(CGSize oldSize)
		{
			this.Layout();
		}
		/// <summary>
		/// The content fills the bounds minus the 44-point strip. Buttons are placed from the last
		/// to the first, right to left, each at least 100 points wide with 8-point gaps. For
		/// example, with a width of 400 and buttons fitting 120 and 60, the last button gets x=272
		/// and the first gets x=164 with width 100.
		/// </summary>
		public override void Layout()
		{
			this.contentView.Frame = new CGRect(0.0, 0.0, this.Bounds.Width, this.Bounds.Height - 28.0 - 16.0);
			double num = this.Frame.Height - 28.0 - 8.0;
			double num2 = this.Bounds.Width;
			for (int i = this.buttons.Count - 1; i >= 0; i--)
			{
				this.buttons[i].SizeToFit();
				double num3 = Math.Max(100.0, this.buttons[i].Bounds.Width);
				this.buttons[i].Frame = new CGRect(num2 - 8.0 - num3, num, num3, 28.0);
				num2 = this.buttons[i].Frame.Left;
			}
		}
		private sealed class ButtonHandler
		{
			internal ReferenceResolver action;
			public ButtonHandler()
			{
			}
			internal void OnActivated(object sender, EventArgs e)
			{
				this.action.abe.Invoke();
			}
		}
	}
	/// <summary>
	/// Hosts content in a ControlProvider inside its own window. With no parent it runs in modal
	/// mode, using a titled, closable, resizable window named after the app; with a parent it uses
	/// the document-modal style so the window can appear as a sheet.
	/// </summary>
	public sealed class MenuItemProvider
    {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CancellationTokenSource cancelTokenSource;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private NSWindow sheetWindowInstance;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private NSView contentView;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool isShowing;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool modalMode;
		private NSWindow parentWindow;
		private ControlProvider contentHost;
		private IntPtr modalSession;
		public MenuItemProvider(NSView content, string title = "")
			: this(null, content, title)
		{

		}
		public MenuItemProvider(NSWindow parent, NSView content, string title = "")
		{
			this.ModalMode = (parent == null);
			this.parentWindow = parent;
			this.ContentView = content;
			this.contentHost = new ControlProvider(content, title);
			this.contentHost.AutoresizingMask = (NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable);
			CGRect cgrect = new CGRect(0.0, 0.0, this.contentHost.Frame.Width, this.contentHost.Frame.Height);
			CGRect contentRect = cgrect;
			NSWindowStyle windowStyle;
			if (this.ModalMode)
			{
				windowStyle = NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Resizable;
			}
			else
			{
				windowStyle = NSWindowStyle.DocModal;
			}
			this.sheetWindow = new DialogSerializer(contentRect, windowStyle);
			if (this.ModalMode)
			{
				this.sheetWindow.Title = DatabaseResolver.AppDisplayName;
			}
			this.sheetWindow.ContentView = this.contentHost;
			this.sheetWindow.WillClose += this.OnWillClose;
		}
		public CancellationTokenSource CancelTokenSource
		{
			[DebuggerStepThrough]
			get
			{
				return this.cancelTokenSource;
			}
			[DebuggerStepThrough]
			private set
			{
				this.cancelTokenSource = value;
			}
		}
		private NSWindow sheetWindow
		{
			[DebuggerStepThrough]
			get
			{
				return this.sheetWindowInstance;
			}
			[DebuggerStepThrough]
			set
			{
				this.sheetWindowInstance = value;
			}
		}
		public NSView ContentView
		{
			[DebuggerStepThrough]
			get
			{
				return this.contentView;
			}
			[DebuggerStepThrough]
			private set
			{
				this.contentView = value;
			}
		}
		public bool IsShowing
		{
			[DebuggerStepThrough]
			get
			{
				return this.isShowing;
			}
			[DebuggerStepThrough]
			private set
			{
				this.isShowing = value;
			}
		}
		public bool ModalMode
		{
			[DebuggerStepThrough]
			get
			{
				return this.modalMode;
			}
			[DebuggerStepThrough]
			private set
			{
				this.modalMode = value;
			}
		}
		/// <summary>
		/// Starts an app-modal session. Use it in modal mode, because ExitOptions ends a modal
		/// session only when ModalMode is set.
		/// </summary>
		public void ReplaceRegistry()
		{
			this.IsShowing = true;
			this.modalSession = NSApplication.SharedApplication.BeginModalSession(this.sheetWindow);
		}
		/// <summary>
		/// Attaches the window as a sheet on the parent. This pairs with non-modal mode for the
		/// same reason.
		/// </summary>
		public void JoinNode()
		{
			this.IsShowing = true;
			NSApplication.SharedApplication.BeginSheet(this.sheetWindow, this.parentWindow);
		}
		public void ReplaceRegistry(List<ReferenceResolver> actions)
		{
			this.contentHost.ReplaceRegistry(actions);
		}
		/// <summary>
		/// Closing the window through its close button runs the same teardown as an explicit
		/// ExitOptions call.
		/// </summary>
		private void OnWillClose(object sender, EventArgs e)
		{
			this.ExitOptions();
		}
		/// <summary>
		/// Ends the modal session or the sheet, whichever matches ModalMode, then unhooks WillClose
		/// and drops the window. Because IsShowing is cleared first, a second call skips the end
		/// step, and the null check skips the rest.
		/// </summary>
		public void ExitOptions()
		{
			if (this.IsShowing)
			{
				this.IsShowing = false;
				if (this.ModalMode)
				{
					NSApplication.SharedApplication.EndModalSession(this.modalSession);
					this.sheetWindow.OrderOut(this.sheetWindow);
				}
				else
				{
					NSApplication.SharedApplication.EndSheet(this.sheetWindow);
					this.sheetWindow.OrderOut(this.sheetWindow);
				}
			}
			if (this.sheetWindow != null)
			{
				this.sheetWindow.WillClose -= this.OnWillClose;
				this.sheetWindow = null;
			}
		}
	}
	internal static class IconConverter
    {
		/// <summary>
		/// Splits on single spaces and keeps empty entries, so arguments cannot contain spaces and
		/// a double space produces an empty argument. The first token is the tool.
		/// </summary>
		public static int ReplaceRegistry(this Authorization authorization, string commandLine, bool checkExitCode = true)
        {
            string[] array = commandLine.Split(new char[] { ' ' }, StringSplitOptions.None);
            string text = array[0];
            string[] args = array.Skip(1).ToArray<string>();
            return authorization.ReplaceRegistry(text, args, checkExitCode);
        }
        public static int ReplaceRegistry(this Authorization authorization, string tool, params string[] args)
        {
            return authorization.ReplaceRegistry(tool, args, true);
        }
        /// <summary>
        /// A cancelled authorization becomes OperationCanceledException. Any other non-success
        /// status becomes AuthExecuteStatusException, carrying the tool and its arguments joined
        /// with the string from ContextTree.ReplaceRegistry(1941).
        /// </summary>
        public static int ReplaceRegistry(this Authorization authorization, string tool, string[] args, bool checkExitCode = true)
		{
			Security.AuthorizationStatus authorizationStatus = (Security.AuthorizationStatus)authorization.ExecuteWithPrivileges(tool, Security.AuthorizationFlags.Defaults, args);
			if (authorizationStatus == Security.AuthorizationStatus.Canceled)
			{
				throw new OperationCanceledException();
			}
			if (authorizationStatus != Security.AuthorizationStatus.Success)
			{
				throw new AuthExecuteStatusException(authorizationStatus, string.Join(ContextTree.ReplaceRegistry(1941), new string[] { tool }.Concat(args)));
			}
			int status;
			// Waits for a child process so its exit status can be read. With checkExitCode set, a
			// failed wait, an abnormal end or any nonzero exit throws
			// AuthExecuteBadReturnCodeException. Otherwise the exit code is returned, even when it
			// is nonzero.
			int pid = Syscall.wait(out status);
			int exitCode = Syscall.WEXITSTATUS(status);
			if (checkExitCode && (pid == -1 || !Syscall.WIFEXITED(status) || Syscall.WEXITSTATUS(status) > 0))
			{
				throw new AuthExecuteBadReturnCodeException(exitCode, string.Join(ContextTree.ReplaceRegistry(1941), new string[] { tool }.Concat(args)));
			}
			return exitCode;
		}
	}
}
