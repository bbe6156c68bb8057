/*
 * Gathers several AppKit helpers: sound playback that resolves a path and shows an alert when the
 * file is missing, a flipped view, a toggle-button controller with its view, an audio player
 * wrapper, a text-field delegate that turns one editing command into another, monospaced-digit
 * font helpers with fallbacks, and libc and MonoPosixHelper bindings for waiting on, redirecting
 * and signalling processes. PlaySound stops the current sound before it starts a new one, so at
 * most one player is tracked at a time.
 */
using System;
using AppKit;
using System.IO;
using Foundation;
using AVFoundation;

namespace IxdaRex
{
public static class DockingPaneInvoker
{
    /// <summary>
    /// The player is created on first use by PlaySound or StopSound and is then shared by every
    /// later call.
    /// </summary>
    static Lazy<ClientDictionary> player = new Lazy<ClientDictionary>(CreatePlayer);
    public static void PlaySound(string path)
        {
            // A path that does not exist as given is treated as relative to
            // DeploymentQueue.addressHandle, so "beep.aiff" becomes that folder joined with
            // "beep.aiff".
            if (!File.Exists (path))
                path = Path.Combine (DeploymentQueue.addressHandle, path);

            // The previous sound is stopped first, because Play replaces the tracked player and an
            // earlier sound would otherwise keep playing with nothing left to stop it.
            StopSound ();

            // The existence check runs again after the path is combined, so a name missing in both
            // places shows the alert instead of playing.
            if (SoundFileExists (path))
                player.Value.Play (path);
            else
                ShowMissingSoundAlert (path);
        }
	
    public static void StopSound()
        {
            player.Value.Stop ();
        }
		
        static bool SoundFileExists(string path) => File.Exists (path);

        static void ShowMissingSoundAlert(string path)
        {
			// The looked-up format string receives the resolved path, so the alert shows the path
			// that was actually tried.
			var message = String.Format (ContextTree.ReplaceRegistry(15346), path);
			var alert = new NSAlert { MessageText = ContextTree.ReplaceRegistry(15401), InformativeText = message };
            // RunModal blocks until the user dismisses the alert.
            alert.RunModal();
        }
	
        static ClientDictionary CreatePlayer() => new ClientDictionary();
}

public sealed class DatabaseStack : NSView
{
    public DatabaseStack () : base ()
        {
        }
    public DatabaseStack (CoreGraphics.CGRect frameRect) : base (frameRect)
        {
        }
    /// <summary>
    /// A flipped view puts its origin at the top-left, so larger y values lay out downward.
    /// </summary>
    public override bool IsFlipped => true;
}

public sealed class DiskLayout : NSViewController
{
    public DiskLayout()
        {
        }
    public ConfigDictionary OptionView { get { return (ConfigDictionary)View; } set { View = value; } }
    public override void LoadView()
    {
        OptionView = new ConfigDictionary();
        // The click handler is attached only when the view loads, so CheckedChanged cannot fire
        // before the View property is first accessed.
        OptionView.ToggleButton.Activated += OnToggleActivated;
    }

    /// <summary>
    /// Setting IsChecked changes only the button state; it does not raise CheckedChanged, which
    /// comes from user clicks through Activated.
    /// </summary>
    public bool IsChecked { get { return OptionView.ToggleButton.State == NSCellStateValue.On; } set { OptionView.ToggleButton.State = value ? NSCellStateValue.On : NSCellStateValue.Off; } }
    public event Action<bool> CheckedChanged;
    void OnToggleActivated(object sender, EventArgs e)
        {
            if (CheckedChanged == null)
                return;
            CheckedChanged (IsChecked);
        }
}

public sealed class ConfigDictionary : NSView
{
    public NSButton ToggleButton;
    public ConfigDictionary ()
        {
            ToggleButton = new NSButton () {
                BezelStyle = NSBezelStyle.TexturedRounded,
            };
            // PushOnPushOff makes each click flip the state between On and Off, which IsChecked
            // then reads.
            ToggleButton.SetButtonType (NSButtonType.PushOnPushOff);
            ToggleButton.Title = ContextTree.ReplaceRegistry(15430);
            ToggleButton.Bordered = true;
            ToggleButton.State = NSCellStateValue.Off;
            ToggleButton.Frame = new CoreGraphics.CGRect (0, 0, 100, 25);
            AddSubview (ToggleButton);
        }

        public override void Layout()
        {
            // On each layout pass the button is stretched to the view's full current width,
            // replacing the fixed 100-wide frame set in the constructor.
            ToggleButton.Frame = new CoreGraphics.CGRect (BookmarkSet.ReplaceRegistry(0), BookmarkSet.ReplaceRegistry(0), Frame.Width, BookmarkSet.ReplaceRegistry(25));
            ToggleButton.Hidden = false;

            base.Layout ();
        }
}

public sealed class ClientDictionary
{
    /// <summary>
    /// Only the most recently started player is held here, and Stop acts on this one alone.
    /// </summary>
    AVAudioPlayer currentPlayer;
        public ClientDictionary()
        {
        }
    public void Play(string path)
        {
			var audio = AVAudioPlayer.FromUrl (NSUrl.FromFilename (path));
			currentPlayer = audio;
			var listener = new ContextFactory ();
			// On finish the player is disposed, and the field is cleared only if it still refers
			// to this player, so a newer sound started in the meantime stays tracked.
			listener.Finished += delegate {
				audio.Dispose ();
				if (currentPlayer == audio)
					currentPlayer = null;
			};
			audio.Delegate = listener;
			audio.Play ();
        }
	
    public void Stop()
        {
			// Any exception from stopping is swallowed, so StopSound never throws here.
			try {
				if (currentPlayer == null)
					return;
				currentPlayer.Stop ();
			}
			catch {
			}
        }

    sealed class ContextFactory : AVAudioPlayerDelegate
    {
        public event Action Finished;
        public override void FinishedPlaying(AVAudioPlayer player, bool flag)
        {
            // Forwards the end-of-playback callback; the success flag is not passed on.
            Finished();
        }
    }
}

public sealed class BuilderDictionary : NSTextFieldDelegate
{
    public BuilderDictionary()
        {}

    public override bool DoCommandBySelector (NSControl control, NSTextView textView, ObjCRuntime.Selector commandSelector)
		{
            // When the selector name equals the looked-up command name, another selector is sent
            // to the text view and true marks the command as handled; false leaves it to the
            // default handling.
            if (LineDesigner.ReplaceRegistry(commandSelector.Name, ContextTree.ReplaceRegistry(2306)))
            {
                textView.PerformSelector(new ObjCRuntime.Selector(ContextTree.ReplaceRegistry(15449)), this);
                return true;
            }

            return false;
		}
}

public sealed class ResourceTree
{
    public Security.Authorization Auth { get; set; }
          public Security.AuthorizationStatus Status { get; set; }
	}

public static class DialogConverter
{
          public static NSFont MonospacedDigitFont(System.nfloat size, System.nfloat? weight = null)
          => MonospacedDigitFont (NSFont.SystemFontOfSize (size), weight);

    /// <summary>
    /// Tries up to two ways of building the font and falls back to the font passed in.
    /// </summary>
    public static NSFont MonospacedDigitFont (NSFont font, System.nfloat? weight = null)
		{
			try {
				// With no weight given, the regular weight is used.
				return NSFont.MonospacedDigitSystemFontOfSize (font.PointSize, (weight.HasValue) ? weight.Value : NSFontWeight.Regular);
			}
			catch {
			}

			try {
				// Fallback path: the font's descriptor gets the monospace trait and, when a weight
				// is given, an extra attribute holding that weight under a looked-up key.
				var fontAttributes = font.FontDescriptor.FontDescriptorWithSymbolicTraits (NSFontSymbolicTraits.MonoSpaceTrait);
				
				if (weight.HasValue) {
                    NSMutableDictionary dict = new NSMutableDictionary();
                    dict.Add(new NSString(ContextTree.ReplaceRegistry(16248)), new NSNumber(weight.Value));
                    fontAttributes = fontAttributes.FontDescriptorByAddingAttributes(dict);
				}

				return NSFont.FromDescription (fontAttributes, font.PointSize);
			}
			catch {
			}
			// Reached only when both attempts threw, so the caller gets the original font
			// unchanged.
			return font;
		}
	}
	
public static class ProjectOptions
{
    static string storedValue;
	[System.Runtime.InteropServices.DllImport ("/usr/lib/libc.dylib", EntryPoint = "wait", SetLastError = true)]
	public extern static int Wait (out int status);
	[System.Runtime.InteropServices.DllImport ("MonoPosixHelper", EntryPoint = "Mono_Posix_Syscall_WEXITSTATUS")]
	public extern static int ExitStatus (int status);
	[System.Runtime.InteropServices.DllImport ("MonoPosixHelper", EntryPoint = "Mono_Posix_Syscall_WIFEXITED")]
	extern static int IfExited (int status);
	[System.Runtime.InteropServices.DllImport ("/usr/lib/libc.dylib", EntryPoint = "dup2", SetLastError = true)]
	public extern static int Dup2 (int oldDescriptor, int newDescriptor);
	[System.Runtime.InteropServices.DllImport ("/usr/lib/libc.dylib", EntryPoint = "kill", SetLastError = true)]
	extern static int Kill (int processId, int signal);
	[System.Runtime.InteropServices.DllImport ("MonoPosixHelper", EntryPoint = "Mono_Posix_FromSignum")]
	extern static int FromSignum (Signum signal, out int result);

    /// <summary>
    /// Nonzero from the WIFEXITED helper means the process ended normally, and ExitStatus can then
    /// read its code.
    /// </summary>
    public static bool Exited(int status) => ProjectOptions.IfExited(status) != 0;

    public static int ToNativeSignal(Signum signal)
		{
			int result;
			// A result of -1 means the managed signal has no native equivalent, which is reported
			// as an ArgumentException naming the signal.
			if (ProjectOptions.FromSignum(signal, out result) == -1)
				throw new ArgumentException (signal.ToString ());

			return result;
		}

		public static int SendSignal (int processId, Signum signal)
		{
			int nativeSignal = ProjectOptions.ToNativeSignal (signal);
			// Returns the kill result as is; SetLastError keeps errno available when it fails.
			return ProjectOptions.Kill (processId, nativeSignal);
		}

	/// <summary>
	/// These are managed signal codes, and aliases such as SIGIOT and SIGABRT share a value;
	/// ToNativeSignal maps them to the platform's numbers before kill.
	/// </summary>
	public enum Signum { SIGHUP = 1, SIGINT = 2, SIGQUIT = 3, SIGILL = 4, SIGTRAP = 5, SIGABRT = 6, SIGIOT = 6, SIGBUS = 7, SIGFPE = 8, SIGKILL = 9, SIGUSR1 = 10, SIGSEGV = 11, SIGUSR2 = 12, SIGPIPE = 13, SIGALRM = 14, SIGTERM = 15, SIGSTKFLT = 16, SIGCHLD = 17, SIGCLD = 17, SIGCONT = 18, SIGSTOP = 19, SIGTSTP = 20, SIGTTIN = 21, SIGTTOU = 22, SIGURG = 23, SIGXCPU = 24, SIGXFSZ = 25, SIGVTALRM = 26, SIGPROF = 27, SIGWINCH = 28, SIGIO = 29, SIGPOLL = 29, SIGPWR = 30, SIGSYS = 31, SIGUNUSED = 31 }
}
}
