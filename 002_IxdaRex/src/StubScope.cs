using System;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;

using AppKit;
using CoreFoundation;
using Foundation;

using NLog;
using NLog.Layouts;
using NLog.Targets;

using IxdaRex.Mac;
using Security;

namespace IxdaRex
{
    static class StubScope
    {
        static Lazy<FileTarget> _nlogFileTarget = new Lazy<FileTarget>(() =>
        {
            var path = Path.Combine(AppLogDirectory, "mac_log.log");
            // The file is created up front only when missing, so an existing log keeps its
            // contents and permissions.
            if (!NSFileManager.DefaultManager.FileExists(path))
                NSFileManager.DefaultManager.CreateFile(path, NSData.FromArray(new byte[0]), new NSFileAttributes
                {
                    PosixPermissions = (short)493
                });

            // With a 1,000,000-byte cap, Rolling numbering and 3 archives, the log takes at most
            // about 4 MB on disk: the live file plus three rolled copies.
            return new FileTarget
            {
                Name = "file",
                FileName = new SimpleLayout(path),
                ArchiveAboveSize = 1000000,
                MaxArchiveFiles = 3,
                ArchiveNumbering = ArchiveNumberingMode.Rolling,
                Layout = new SimpleLayout("${date:format=yyyy-MM-ddTHH\\:mm\\:ss.ffK} ${level} ${message}")
            };
        });

        static Lazy<LogFactory> _nlogFactory = new Lazy<LogFactory>(() =>
        {
            var config = new NLog.Config.LoggingConfiguration();
            // Trace logging needs both flags set; otherwise only Info and above reach the file.
            var level = AssistantLayout.BackdoorEnabled && DefaultsInfo.Instance.AssistantEnabled ? LogLevel.Trace : LogLevel.Info;
            config.AddTarget(NLogFileTarget);
            config.LoggingRules.Add(new NLog.Config.LoggingRule("*", level, NLogFileTarget));
            // With ThrowExceptions off, logging failures never escape into app code.
            var factory = new LogFactory(config)
            {
                ThrowExceptions = false
            };
            // The file target is also reached through NLogFileTarget, so the file is set up before
            // any logger writes.
            factory.ReconfigExistingLoggers();
            return factory;
        });

        static Lazy<string> _appDataDirectory = new Lazy<string>(CreateAppDataDirectory);

        public static string AppTag;

        public static FileTarget NLogFileTarget => _nlogFileTarget.Value;
        public static LogFactory NLogFactory => _nlogFactory.Value;

        static void Main(string[] args)
        {
            // Main is the only place that names this thread.
            Thread.CurrentThread.Name = "NSThread.Main";

            // Cocoa must be set up before any AppKit or Foundation calls below.
            NSApplication.Init();
            
            ServiceProvider.Service = new AppService();
            AppSettings.ServiceName = ServiceProvider.Service.ToString();
            
            // A failed init is ignored so the app can still start without it.
            try
            {
                AssistantLayout.IncreaseConfig(AppDataDirectory, AssistantLayout.GetAppInfoRes());
            }
            catch { }
            
            ProcessSite.IncreaseConfig();
            ProcessSite.CopyResource();
            
            if (CommandLineOptions.Instance.ServiceMode
                || CommandLineOptions.Instance.LocalServiceMode)
            {
                // Background mode
                var client = new ClientSerializer();
                // Local service mode starts the host without waiting and then goes on to the
                // windowed app in the same process.
                if (CommandLineOptions.Instance.LocalServiceMode)
                    client.Invoke();
                else
                {
                    // Start blocks until the service ends, and the return keeps the service
                    // process from opening the UI.
                    client.Execute(); // Service install process runs server calls and wait until leaves 
                    return;
                }
            }

            // Programm mode
            if (CheckInstall())
                return;

            var app = NSApplication.SharedApplication;
            app.Delegate = new ComponentEditor();
            var uexcep = AppState.UnhandledException;
            var firstRun = true;
            // The loop runs app.Run at least once, then again after each exception it catches, so
            // one failure in the run loop does not end the process.
            while (firstRun || uexcep != null) try
                {
                    firstRun = false;

                    // Cocoa app can start from another thread,
                    // so rethow exception on main thread
                    if (uexcep != null)
                    {
                        // The exception is copied into a local so the delayed handler reports this
                        // one, even after uexcep is reassigned below.
                        var pending = uexcep;
                        uexcep = AppState.UnhandledException;
                        // The handler runs a second later on a global queue, after app.Run has
                        // been re-entered, so the report does not block the restarted run loop.
                        DispatchQueue.DefaultGlobalQueue.DispatchAfter(
                            new DispatchTime(DispatchTime.Now, TimeSpan.FromSeconds(1)), 
                            () => ProcessSite.Instance.IncreaseConfig(pending));

                    }
                    
                    app.Run();
                    
                }
                catch (Exception ex)
                {
                    // The caught exception is kept for the next pass, which reports it and then
                    // calls app.Run again.
                    uexcep = ex;
                }
        }

        // Returns true to terminate the current instance and run with new location
        static bool CheckInstall()
        {
            if (string.IsNullOrWhiteSpace(CommandLineOptions.Instance.InstallTarget))
                return false;

            // With the service installed, the move and the reinstall need administrator rights.
            // Without the service, the app moves with no authorization.
            if (ServiceInfo.IsServiceInstalled)
            {
                var res = DeviceList.IncreaseConfig();
                if (res.Status != AuthorizationStatus.Success)
                {
                    ViewService.IncreaseConfig("Unable to get administrator privileges, application will be installed in user directory");
                    return false;
                }

                var status = LetsMove.ForceMove(CommandLineOptions.Instance.InstallTarget, res.Auth, false, false, false);
                if (status != LetsMove.MoveResult.Success)
                {
                    ViewService.IncreaseConfig("Allication installation error happened, application will be installed in user directory");
                    return false;
                }

                // Install service from new location
                try
                {
                    // The async install is waited on synchronously because startup cannot go on
                    // until it finishes.
                    var wok = ServiceInfo.InstallService(res.Auth).GetAwaiter().GetResult();
                    if (!wok)
                    {
                        ViewService.IncreaseConfig("Allication installation error happened, application will be installed in user directory");
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    ProcessSite.Instance.RebuildControl(ex);
                    ViewService.IncreaseConfig($"Unable to install service, application will be installed in user directory\nReason: {ex.Message}");
                    return false;
                }

                // The old bundle is removed only after the move and the service install have both
                // succeeded, so a failure leaves the current copy in place.
                LetsMove.DeleteOrTrash(NSBundle.MainBundle.BundlePath);
                LetsMove.Relaunch(CommandLineOptions.Instance.InstallTarget);
            }
            else
            {
                var status = LetsMove.ForceMove(CommandLineOptions.Instance.InstallTarget, null, true, true, false);
                if (status != LetsMove.MoveResult.Success)
                {
                    ViewService.IncreaseConfig("Allication installation error happened, application will be installed in user directory");
                    return false;
                }
            }

            // Reaching here means the move succeeded, so the caller exits this instance.
            return true;
        }

        static void UpdateInstallation()
        {
        }


        /// <summary>
        /// Returns Application Support directories. Specifying 'true' for specifies the 
        /// local (non-iCloud) root Application Support directory.
        /// </summary>
        public static string GetAppSupportDirectory(bool local)
            => Path.Combine(
                NSSearchPath.GetDirectories(
                        NSSearchPathDirectory.ApplicationSupportDirectory,
                        local ? NSSearchPathDomain.Local : NSSearchPathDomain.User,
                        true)[0], 
                "Meltara", 
                "IxdaRex5");

        public static string AppDataDirectory => _appDataDirectory.Value;

        /// <summary>
        /// Returns the Logs directory under Library. Specifying 'true' selects the 
        /// local root Library directory.
        /// </summary>
        public static string GetLogsDirectory(bool local)
            => Path.Combine(
                NSSearchPath.GetDirectories(
                    NSSearchPathDirectory.LibraryDirectory,
                    local ? NSSearchPathDomain.Local : NSSearchPathDomain.User,
                    true)[0],
                "Logs",
                "Meltara");

        public static string AppLogDirectory => _appLogDirectory.Value;

        static Lazy<string> _appLogDirectory
            => new Lazy<string>(() =>
            {
                // Service mode uses the local Library domain and UI mode uses the user domain, so
                // each mode logs to its own folder.
                var res = GetLogsDirectory(CommandLineOptions.Instance.ServiceMode);
                if (!NSFileManager.DefaultManager.FileExists(res))
                    NSFileManager.DefaultManager.CreateDirectory(res, true, new NSFileAttributes
                    {
                        PosixPermissions = (short)(511)
                    });

                return res;
            });

        static string CreateAppDataDirectory()
        {
            // As with logs, service mode keeps data in local Application Support and UI mode in
            // the user domain.
            var dir = GetAppSupportDirectory(CommandLineOptions.Instance.ServiceMode);
            if (!NSFileManager.DefaultManager.FileExists(dir))
                NSFileManager.DefaultManager.CreateDirectory(dir, true, new NSFileAttributes
                {
                    PosixPermissions = (short) (511)
                });

            return dir;
        }
    }
}
