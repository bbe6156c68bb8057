using System;
using System.Collections.Generic;
using Seldevel.Model.Default;
using Seldevel.Settings;
using System.Linq;
using System.Threading.Tasks;
using Seldevel.Settings.Default;
using Microsoft.Owin.Hosting;
using Nancy.Owin;
using Seldevel.Controller;
using Seldevel.Utility;
using Seldevel.Model;
using NLog;

namespace WebInterface
{
	public static partial class WebServer
	{
		public static IBaseConfiguration[] Configurations;
		public static CanvasCreationDelegate CreateNGraphicsCanvas;
		public static string PP2MachineInfo;
		public static IxdaRex.PlatformType PP2Platform;
		public static string PP2os;
		public static string PP2build;
		public static WebView WebView = new WebView();
		public static Action<Exception> OnThreadException;
		public static Action<Exception> OnPageException;

	    private static ServerConnection _connection;
	    public static ServerConnection Connection {
	        get { return _connection; }
	        set {
	            // The handlers are removed from the old PingServer before the swap, so a replaced
	            // connection no longer drives this view.
	            if (_connection != null) {
	                _connection.PingServer.SettingsChangedEvent -= PingServer_SettingsChangedEvent;
	                _connection.PingServer.SummaryListUpdated -= PingServer_SummaryListUpdated;
	            }
	            _connection = value;
	            if (_connection != null) {
	                _connection.PingServer.SettingsChangedEvent += PingServer_SettingsChangedEvent;
	                _connection.PingServer.SummaryListUpdated += PingServer_SummaryListUpdated;
	                // Column widths are scaled by 1.4 for the browser layout. The lambda
	                // multiplies Width on each definition it is given, so each assignment of
	                // Connection scales those definitions again.
	                TargetColDefs = Connection.TargetColumnDefs.Select(d => { d.Width *= 1.4f; return d; }).ToList();
	                SummaryColDefs = Connection.SummaryColumnDefs.Select(d => { d.Width *= 1.4f; return d; }).ToList();
	            }
	        }
	    }

		/// <summary>
		/// Drops every web summary view whose summary id no longer appears in the engine's summary
		/// list.
		/// </summary>
		static void PingServer_SummaryListUpdated()
		{
			var list = PingServer.GetAllSummaryDetails();
			var removelist = new List<string>();
			// Ids are collected first and removed afterwards, because removing entries from
			// Summaries while enumerating its Values would invalidate the enumerator.
			foreach (var summary in WebView.Summaries.Values)
				if (list.FirstOrDefault(dpd => dpd.Id == summary.AttachedSummaryInterface.Id) == null)
					removelist.Add(summary.AttachedSummaryInterface.Id);
			foreach (var s in removelist)
				WebView.Summaries.Remove(s);
		}
		public static TableDefinition TargetColDefs { get; private set; }
		public static TableDefinition SummaryColDefs { get; private set; }

		public static IPingServer PingServer {
	        get { return Connection.PingServer; }
	    }
		static void PingServer_SettingsChangedEvent(ISettingsChangedEventArgs args) {
			// The lock on PingServer makes the configuration reload and the display refresh of
			// each view run as one step for code that locks the same object.
			lock (PingServer) {
				Configurations = PingServer.GetConfigurations();
				foreach (var summary in WebView.Summaries.Values.Select(x=>x)) {
					summary.AttachedSummaryInterface.DisplaySettings = GetCurrentDisplaySettings(summary.AttachedSummaryInterface.Id);
				}
				foreach (var target in WebView.Targets.Select(x => x.Value)) {
					target.AttachedPingQueryInterface.DisplaySettings = GetCurrentDisplaySettings(target.AttachedPingQueryInterface.Id);
				}
			}
		}

		public static string RootWebResourcesPath { get; set; }
		public static string UrlAndPort { get { return string.Format(Strings.WebServer_UrlAndPort_http___0__1_, Settings.Port, Strings.WebServer_UrlAndPort__); } }

		/// <summary>
		/// Packs a GUID's 16 bytes into a short session token. Input that does not parse as a GUID
		/// is rethrown with the input string in the message.
		/// </summary>
		public static string SessionFromGuid(string guidString) { try { var guid = Guid.Parse(guidString); return guid.ToByteArray().SafeBase94(); } catch (Exception ex) { throw new Exception(guidString + Strings.WebServer_SafeBase94_is_not_string_of_valid_guid, ex); } }
		/// <summary>
		/// Reverses SessionFromGuid. A decoded array of any length other than 16 yields an empty
		/// string rather than an exception.
		/// </summary>
		public static string GuidFromSession(string shortString) { var array = shortString.SafeBase94ToByteArray(); if (array.Length == 16) { var guid = new Guid(array); var streamAsString = guid.ToString(); return streamAsString; } else return string.Empty; }

        /// <summary>
        /// Indicates if the WebServer uses the specific port for listening to incoming HTTP requests.
        /// </summary>
		public static bool IsRunning()
		{
			return _webInstance != null;
		}

        public static IDisposable _webInstance = null;
        private static bool _lastAttemptedMode = false;
        /// <summary>
        /// The port the WebServer is running on. Only valid, if IsRunning is true
        /// </summary>
        public static int _LastPort = 0;

        public static bool ShouldServerBeEnabled
        {
            get
            {
                return _lastAttemptedMode;
            }
            set
            {
                var isrunning = IsRunning();
                // Only a change of state starts or stops the server, so setting the current value
                // again does nothing.
                if (value != isrunning) {
                    if (value == false) {
                        Stop();
                    } else {
                        Start();
                    }
                    _lastAttemptedMode = value;
                }
            }
        }

	    public static SettingStorage SettingStorage { get; set;}
		private static WebServerSettings _settings = new WebServerSettings();
		public static WebServerSettings Settings { get { return _settings; }  set { _settings.CopyFrom(value);} }

		/// <summary>
		/// Awaits the task so its exception is passed to OnThreadException when that handler is
		/// set.
		/// </summary>
		public static async void ErrorHandle(this Task task)
		{
			try { await task; } catch (Exception ex){ var e=WebServer.OnThreadException; if(e!=null) e(ex); }
		}
        /// <summary>
        /// Start returns at once. The server comes up on a long-running task, so IsRunning stays
        /// false until WebApp.Start has completed, and a failure is reported only through
        /// OnThreadException.
        /// </summary>
        public static void Start() {
            Task.Factory.StartNew(() => {
                _LastPort = Settings.Port;
				_lastAttemptedMode = true;
                var nancyOptions = new NancyOptions { Bootstrapper = new Bootstrapper(RootWebResourcesPath) };
				_webInstance = WebApp.Start(UrlAndPort, app => app.UseNancy(nancyOptions));
            }, TaskCreationOptions.LongRunning).ErrorHandle();
        }

        /// <summary>
        /// Stop clears the instance and the mode even when no server was running.
        /// </summary>
        public static void Stop() {
            if (_webInstance!=null)
            {
                _webInstance.Dispose();
            }
            _webInstance = null;
            _lastAttemptedMode = false;
        }
    }
}
