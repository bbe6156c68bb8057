/*
 * Hosts a local OWIN web app that runs Nancy, and keeps the cached summary and target views in
 * step with the current connection's ping server. Assigning Connection moves the two event
 * subscriptions from the old ping server to the new one and takes its column definitions. A
 * settings change recomputes display settings for every cached view under a lock on the ping
 * server, and a summary list update drops cached summaries the server no longer reports. Start
 * builds the host on a background task and Stop disposes it; PingServer and both handlers need
 * Connection to be set first.
 */
using System;
using System.Collections.Generic;
using Seldevel.Settings;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Owin.Hosting;
using Nancy.Owin;
using Seldevel.Controller;
using Seldevel.Utility;
using IxdaRex;
using Owin;
using Seldevel.Model;
using NLog;

namespace WebInterface
{
	public static partial class WebServer
	{
		public static IBaseConfiguration[] Configurations;
		public static CanvasCreationDelegate CreateNGraphicsCanvas;
		public static string PP2MachineInfo;
		public static IxdaRex.PcitureResolver PP2Platform;
		public static string PP2os;
		public static string PP2build;
		public static WebView WebView = new WebView();
		public static Action<Exception> OnThreadException;
		public static Action<Exception> OnPageException;

	    private static ServerConnection _connection;
	    public static ServerConnection Connection {
	        get { return _connection; }
	        set {
	            // Unsubscribing from the previous ping server first means a replaced connection no
	            // longer drives this cache.
	            if (_connection != null) {
	                _connection.PingServer.SettingsChangedEvent -= PingServer_SettingsChangedEvent;
	                _connection.PingServer.SummaryListUpdated -= PingServer_SummaryListUpdated;
	            }
	            _connection = value;
	            if (_connection != null) {
	                _connection.PingServer.SettingsChangedEvent += PingServer_SettingsChangedEvent;
	                _connection.PingServer.SummaryListUpdated += PingServer_SummaryListUpdated;
	                // Column widths are scaled by 1.4 for the browser layout. The loops multiply
	                // the width of the connection's own definitions, so each assignment of
	                // Connection scales those definitions again.
	                TargetColDefs = Connection.TargetColumnDefs; foreach (var d in TargetColDefs) d.CopyResource *= 1.4f;
	                SummaryColDefs = Connection.SummaryColumnDefs; foreach (var d in SummaryColDefs) d.CopyResource *= 1.4f;
	            }
	        }
	    }

		/// <summary>
		/// Removal happens in a second loop because removing from Summaries while enumerating its
		/// Values would break the enumeration. Each cached summary is searched for in the full
		/// list, so the cost grows with the product of the two counts.
		/// </summary>
		static void PingServer_SummaryListUpdated()
		{
			var list = PingServer.GetAllSummaryDetails();
			var removelist = new List<string>();
			foreach (var summary in WebView.Summaries.Values)
				if (list.FirstOrDefault(dpd => dpd.UniqueID == summary.UniqueID) == null)
					removelist.Add(summary.UniqueID);
			foreach (var s in removelist)
				WebView.Summaries.Remove(s);
		}
		public static TextFileType TargetColDefs { get; private set; }
		public static TextFileType SummaryColDefs { get; private set; }

		public static IPingServer PingServer {
	        get { return Connection.PingServer; }
	    }
		/// <summary>
		/// Configurations is reloaded before the loops, then every cached summary and target gets a
		/// new dhf computed from its IncreaseConfig result.
		/// </summary>
		static void PingServer_SettingsChangedEvent(ISettingsChangedEventArgs args) {
			lock (PingServer) {
				Configurations = PingServer.GetConfigurations();
				foreach (var summary in WebView.Summaries.Values.Select(x=>x)) {
					summary.dhf = GetCurrentDisplaySettings(summary.IncreaseConfig());
				}
				foreach (var target in WebView.Targets.Select(x => x.Value)) {
					target.dhf = GetCurrentDisplaySettings(target.IncreaseConfig());
				}
			}
		}

		public static string RootWebResourcesPath { get; set; }
		public static string UrlAndPort { get { return string.Format("http://127.0.0.1:{0}/", Settings.Port); } }

		/// <summary>
		/// Parses the text to the GUID's 16 bytes and encodes them with SafeBase94. Bad input is
		/// rethrown with the text in the message and the parse error kept as the inner exception.
		/// </summary>
		public static string SessionFromGuid(string guidString) { try { var guid = Guid.Parse(guidString); return guid.ToByteArray().SafeBase94(); } catch (Exception ex) { throw new Exception(guidString + " is not string of valid guid", ex); } }
		/// <summary>
		/// Reverse of SessionFromGuid. A decode that does not give exactly 16 bytes returns an
		/// empty string instead of throwing.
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
            // Acts only when the requested state differs from whether a host instance exists, so
            // setting true while running does nothing. Start returns before its task runs, so
            // IsRunning can still be false right after.
            set
            {
                var isrunning = IsRunning();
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
		private static NodeStream _settings = new NodeStream();
		/// <summary>
		/// The setter calls CopyFrom on the held instance instead of replacing it, so the getter
		/// keeps returning the same object.
		/// </summary>
		public static NodeStream Settings { get { return _settings; }  set { _settings.CopyFrom(value);} }

		public static async void ErrorHandle(this Task task)
		{
			// The delegate is copied to a local so it cannot become null between the check and the
			// call. With no handler, the exception is dropped.
			try { await task; } catch (Exception ex){ var e=WebServer.OnThreadException; if(e!=null) e(ex); }
		}
        public static void Start() {
            // Start returns at once. The port capture and host creation run on a long-running
            // task, and a failure there reaches OnThreadException through ErrorHandle.
            Task.Factory.StartNew(() => {
                _LastPort = Settings.Port;
				_lastAttemptedMode = true;
                var nancyOptions = new NancyOptions { Bootstrapper = new Bootstrapper(RootWebResourcesPath) };
				// Middleware runs in order: the exception catcher wraps everything, basic auth
				// gets a delegate that reads Settings on each use, and Nancy serves the pages.
				_webInstance = WebApp.Start(UrlAndPort, app => app.Use(typeof(ExceptionCatcherMiddleware)).Use(typeof(BasicAuthMiddleware), (Func<NodeStream>)(() => Settings)).UseNancy(nancyOptions));
            }, TaskCreationOptions.LongRunning).ErrorHandle();
        }

        public static void Stop() {
            if (_webInstance!=null)
            {
                _webInstance.Dispose();
            }
            // The fields are reset even when nothing was running, so Stop can be called more than
            // once.
            _webInstance = null;
            _lastAttemptedMode = false;
        }
    }
}
