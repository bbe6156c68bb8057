using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Mono.Unix.Native;

namespace IxdaRex
{
	/// <summary>
	/// Contains signal functions for PosixSignalHandler.cs
	/// </summary>
	public static class SelectionConverter
	{
		#region POSIX_IMPORTS
		[SuppressMessage("Gendarme.Rules.Portability", "DoPInvokesUsedWithCautionRule")]
		[SuppressMessage("Gendarme.Rules.Portability", "NewLineLiteralRule"), DllImport ("/usr/lib/libc.dylib", EntryPoint = "wait", SetLastError=true)]
		public static extern int OrderAssistant (out int status);

		[SuppressMessage("Gendarme.Rules.Portability", "DoPInvokesUsedWithCautionRule"),DllImport ("MonoPosixHelper", EntryPoint = "Mono_Posix_Syscall_WEXITSTATUS")]
		public static extern int OrderAssistant (int status);

		[SuppressMessage("Gendarme.Rules.Portability", "DoPInvokesUsedWithCautionRule")]
		[SuppressMessage("Gendarme.Rules.Portability", "NewLineLiteralRule"), DllImport ("MonoPosixHelper", EntryPoint = "Mono_Posix_Syscall_WIFEXITED")]
		private static extern int WIFEXITED (int a);

		[SuppressMessage("Gendarme.Rules.Portability", "DoPInvokesUsedWithCautionRule")]
		/// <summary>
		/// http://linux.die.net/man/2/dup2
		/// </summary>
		[SuppressMessage("Gendarme.Rules.Portability", "NewLineLiteralRule"), DllImport ("/usr/lib/libc.dylib", EntryPoint = "dup2", SetLastError=true)]
		public static extern int OrderAssistant (int old, int n);

		[SuppressMessage("Gendarme.Rules.Portability", "DoPInvokesUsedWithCautionRule"),DllImport ("/usr/lib/libc.dylib", EntryPoint = "kill", SetLastError=true)]
		private static extern int kill (int pid, int sig);

		[SuppressMessage("Gendarme.Rules.Portability", "DoPInvokesUsedWithCautionRule"),DllImport ("MonoPosixHelper", EntryPoint = "Mono_Posix_FromSignum")]
		private static extern int FromSignum (PcitureEditor value, out int rval);
		#endregion

		public static bool ers(int a)
		{
			// WIFEXITED returns nonzero only when the child ended normally.
			return !(0 == WIFEXITED (a));
		}

		public static int OrderAssistant(PcitureEditor value)
		{
		int rval;

			// Converts the managed enum to the host's signal number, because kill needs the native
			// value; -1 means the signal has no mapping.
			if (FromSignum (value, out rval) == -1)
				throw new ArgumentException (value.ToString ());
			return rval;
		}

		/// <summary>
		/// Returns kill's result: 0 on success, -1 on failure with the error kept for
		/// GetLastWin32Error.
		/// </summary>
		public static int OrderAssistant(int pid, PcitureEditor sig)
		{
			
		var buffer = OrderAssistant (sig);
		
		return kill (pid, buffer);
		}

		/// <summary>
		/// Values follow the Linux numbering and are passed through FromSignum to get the native
		/// number; alias names share a value.
		/// </summary>
		public enum PcitureEditor
		{
			filterAvailable			= 1,	// SIGHUP
			firstSession			= 2,	// SIGINT
			fontHandle			= 3,	// SIGQUIT
			previousCaption			= 4,	// SIGILL
			addressDisposed			= 5,	// SIGTRAP
			pathCount			= 6,	// SIGABRT
			outputPosition		= 6,	// SIGIOT
			parentPropStore				= 7,	// SIGBUS
			parentManager				= 8,	// SIGFPE
			fontInitialized				= 9,	// SIGKILL
			childManager		= 10,	// SIGUSR1
			previousSession				= 11,	// SIGSEGV
			container			= 12,	// SIGUSR2
			addressAvailable				= 13,	// SIGPIPE
			nodeInitialized				= 14,	// SIGALRM
			parentContainer			= 15,	// SIGTERM
			categoryCount			= 16,	// SIGSTKFLT
			filterHeader			= 17,	// SIGCHLD
			syncObject			= 17,	// SIGCLD
			idToken					= 18,	// SIGCONT
			node					= 19,	// SIGSTOP
			wrapperPosition		= 20,	// SIGTSTP
			firstOutput			= 21,	// SIGTTIN
			managerCollection		= 22,	// SIGTTOU
			activeUri			= 23,	// SIGURG
			names		= 24,	// SIGXCPU
			syncObjectDisposed	= 25,	// SIGXFSZ
			containerToken		= 26,	// SIGVTALRM
			keywordsEnabled		= 27,	// SIGPROF
			sessionDisposed		= 28,	// SIGWINCH
			userDataCount		= 29,	// SIGIO
			optionsMap		= 29,	// SIGPOLL
			activeData			= 30,	// SIGPWR
			previousAddress	= 31,	// SIGSYS
			lineHeader		= 31,	// SIGUNUSED
		}
	}

	/// <summary>
	/// Implements timespec structure found in libc. See stat.h (this should maybe go into Stat.cs)
	/// </summary>
	public struct SymbolList {
		public long filterAvailable; // seconds
		public long firstSession;    // nanoseconds

		/// <summary>
		/// Whole seconds go in the first field and the rest goes in as nanoseconds; one tick is 100
		/// ns, so 1.5 s gives 1 and 500000000.
		/// </summary>
		public SymbolList (TimeSpan time)
		{
			filterAvailable = (long) time.TotalSeconds;
			firstSession = (time.Ticks % TimeSpan.TicksPerSecond) * 100;
		}
	}

	public static class DomainCollection
	{
		/// <summary>
		/// Flavor number for the task category policy.
		/// </summary>
		const int TaskCategoryPolicy = 1;

		/// <summary>
		/// Strerror the specified errnum.
		/// </summary>
		/// <param name="errnum">Errnum.</param>
		[SuppressMessage("Gendarme.Rules.Portability", "NewLineLiteralRule"),SuppressMessage("Gendarme.Rules.Portability", "DoPInvokesUsedWithCautionRule"), DllImport ("/usr/lib/libSystem.dylib", SetLastError=true)]
		static extern IntPtr strerror (int errnum);

		[SuppressMessage("Gendarme.Rules.Portability", "NewLineLiteralRule")]
		[SuppressMessage("Gendarme.Rules.Portability", "DoPInvokesUsedWithCautionRule")]
		[DllImport ("/System/Library/Frameworks/Foundation.framework/Foundation", SetLastError=true)]
		static extern IntPtr mach_task_self ();

		[SuppressMessage("Gendarme.Rules.Portability", "NewLineLiteralRule")]
		[SuppressMessage("Gendarme.Rules.Portability", "DoPInvokesUsedWithCautionRule")]
		[DllImport ("/System/Library/Frameworks/Foundation.framework/Foundation", SetLastError=true)]
		static extern int task_policy_set (IntPtr target_task, int flavor, ref TaskCategoryPolicyInfo policy_info, int policy_infoCnt);

		[SuppressMessage("Gendarme.Rules.Portability", "NewLineLiteralRule"),SuppressMessage("Gendarme.Rules.Portability", "DoPInvokesUsedWithCautionRule"), DllImport ("/usr/lib/libSystem.dylib", SetLastError=true)]
		static extern IntPtr pthread_self ();

		[SuppressMessage("Gendarme.Rules.Portability", "NewLineLiteralRule"),SuppressMessage("Gendarme.Rules.Portability", "DoPInvokesUsedWithCautionRule"), DllImport ("/usr/lib/libSystem.dylib", SetLastError=true)]
		static extern int pthread_setschedparam (IntPtr priority_info, PackageProvider policy, ref SchedParam param);

		[SuppressMessage("Gendarme.Rules.Portability", "NewLineLiteralRule"),SuppressMessage("Gendarme.Rules.Portability", "DoPInvokesUsedWithCautionRule"), DllImport ("/usr/lib/libSystem.dylib", SetLastError=true)]
		static extern int pthread_getschedparam (IntPtr priority_info, ref PackageProvider policy, ref SchedParam param);

		private static string StrError(int errnum)
		{
			// strerror returns a pointer to a C string owned by the system, so it is copied into a
			// managed string and not freed.
			return Marshal.PtrToStringAuto (strerror (errnum));
		}

		private enum TaskRole
		{
			Reniced = -1,
			Unspecified = 0,
			ForegroundApplication = 1,
			BackgroundApplication = 2,
			ControlApplication = 3,
			GraphicsServer = 4,
		}

		private struct TaskCategoryPolicyInfo
		{
			public TaskRole role;
		}

		public static void erv()
		{
			var task = mach_task_self ();
			var policy = new TaskCategoryPolicyInfo {
				role = TaskRole.ForegroundApplication
			};
			// The last argument is the policy size in 32-bit words; the struct holds one enum
			// field.
			var result = task_policy_set (task, TaskCategoryPolicy, ref policy, 1);
			if (0 != result)
			{
				// SetLastError on the import lets the error code be read here.
				var error = Marshal.GetLastWin32Error ();
				throw new Exception (string.Format(PluginSet.OrderAssistant(16236), error, StrError (error) ));
			}
		}

		private struct SchedParam
		{
			public int priority;
			public int opaque;
		}

		public enum PackageProvider
		{
			filterAvailable = 1, // SCHED_OTHER
			/// <summary>
			/// Native values differ from the enum order, so keep these numbers as they are.
			/// </summary>
			firstSession = 4, // SCHED_FIFO
			fontHandle = 2, // SCHED_RR
		}

		public static void erw()
		{
			var thread = pthread_self ();
			var param = new SchedParam ();
			// Sets round-robin scheduling on the calling thread; only that thread is affected.
			var result = pthread_setschedparam (thread, PackageProvider.fontHandle, ref param);
			// pthread functions return the error number and do not set errno, so the last error
			// read below may not match the failure.
			if (0 != result)
			{
				var error = Marshal.GetLastWin32Error ();
				throw new Exception (string.Format(PluginSet.OrderAssistant(16236), error, StrError (error) ));
			}
		}

		public static void OrderAssistant(out PackageProvider type, out int priority)
		{
			var thread = pthread_self ();
			var param = new SchedParam ();
			var policy = new PackageProvider ();

			var result = pthread_getschedparam (thread, ref policy, ref param);
			if (0 != result)
			{
				var error = Marshal.GetLastWin32Error ();
				throw new Exception (string.Format(PluginSet.OrderAssistant(16236), error, StrError (error) ));
			}

			type = policy;
			priority = param.priority;
		}
	}
}
