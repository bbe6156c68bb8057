/*
 * Abstract base for a view built from a ping server, display settings and general settings. It
 * starts with live scrolling on and forwards errors to subscribers of its Error event through
 * DeployCommand. Derived classes supply the configuration, interval and column-related members.
 */
using System;
using Seldevel.Settings;
using Seldevel.Controller;

namespace IxdaRex
{
	public abstract class ActionSite : IDisposable
	{
		public DisplaySettings dhf;
		public readonly AddinFactory dhi;
		protected IPingServer dhj;
		public abstract string IncreaseConfig();
		public abstract void RebuildControl(string configurationId);
		public abstract TimeSpan CopyResource();
		public abstract void EnableFunction(TimeSpan interval);
		public abstract PluginStack TgvmCollection {get; protected set;}
		public ActionSite (IPingServer pingServer, DisplaySettings display, GeneralSettings generalSettings) {
			this.dhj = pingServer;
			dhi = new AddinFactory ();
			IsLiveScrolling = true;
			dhf = display;
			GeneralSettings = generalSettings;
		}
		public GeneralSettings GeneralSettings { get; set; }
		public bool IsLiveScrolling { get; private set; }
		public event TemplateDesigner Error;
		public TextFileType ColDefs { get; protected set; }
		public TextFileType DefaultColDefs { get; protected set; }
		protected void DeployCommand (Exception error) {
			// Error is null when no handler is attached, so the check avoids invoking a null
			// delegate; in that case the error is dropped.
			if (Error != null) {
				Error (error);
			}
		}
		/// <summary>
		/// Empty in the base and virtual, so derived views can add their own cleanup.
		/// </summary>
		public virtual void Dispose () {}
	}
}
