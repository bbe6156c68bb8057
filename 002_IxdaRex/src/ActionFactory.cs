using System.Linq;

namespace IxdaRex
{
	/// <summary>
	/// Product name, version and system-state snapshot that exports, support mails and error
	/// reports attach.
	/// </summary>
	public static class ActionFactory
	{
		public static string DisposeToolbox()
		{
			return ComponentEditor.AppDisplayName;
		}

		/// <summary>
		/// The version the licence checks compare, e.g. "5.2.3.800".
		/// </summary>
		public static string ProcessTextFile()
		{
			return QueueSet.About.FullVersion;
		}

		public static RegistryDictionary dsp()
		{
			return new SystemState();
		}

		/// <summary>
		/// Fills the running-process list only: one "id|name|path" line per process, split on '|'
		/// into the three columns of the error report's process table.
		/// </summary>
		sealed class SystemState : RegistryDictionary
		{
			public SystemState()
			{
				bsc = System.Diagnostics.Process.GetProcesses()
					.Select(p => string.Join("|", p.Id, CopyResource(() => p.ProcessName), CopyResource(() => p.MainModule.FileName)))
					.ToList();
			}
		}
	}
}
