using System;
using Seldevel.Settings;
using Seldevel.Controller;

namespace IxdaRex
{
	/// <summary>
	/// Base for trace views: holds the ping server, display and general settings, and column
	/// definitions.
	/// </summary>
	public abstract class TraceViewBase : IDisposable
	{
		public DisplaySettings Display;
		public readonly AddinFactory Addins;
		protected IPingServer pingServer;
		public abstract string GetTargetName();
		public abstract void SetTargetName(string targetName);
		public abstract TimeSpan GetFocusTime();
		public abstract void SetFocusTime(TimeSpan focusTime);
		public abstract PluginStack TgvmCollection {get; protected set;}
		public TraceViewBase (IPingServer pingServer, DisplaySettings display, GeneralSettings generalSettings) {
			this.pingServer = pingServer;
			Addins = new AddinFactory ();
			// A new view starts following live data.
			IsLiveScrolling = true;
			Display = display;
			GeneralSettings = generalSettings;
		}
		public GeneralSettings GeneralSettings { get; set; }
		public bool IsLiveScrolling { get; private set; }
		public event TemplateDesigner Error;
		public TextFileType ColDefs { get; protected set; }
		public TextFileType DefaultColDefs { get; protected set; }
		/// <summary>
		/// Raises Error only when a handler is attached.
		/// </summary>
		protected void OnError (Exception error) {
			if (Error != null) {
				Error (error);
			}
		}
		public virtual void Dispose () {}
	}
}
