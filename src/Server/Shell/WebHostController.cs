/*
 * Runs the server lifecycle. Initialize sets the working directory, prepares platform helpers and
 * the data and log folders, builds the service container and starts the startup services. It then
 * initializes the web host, starts it if asked, and returns the URL only when it started. Stop
 * tears down in reverse order: it stops the host, disposes it, stops the startup services and then
 * the profiler. Each step is wrapped so that a failure is logged and the later steps still run,
 * and the stopped message is always printed. Once the container is built, a second Initialize call
 * throws.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.Host.WindowsService;
using Oblatix.ManicTime.Server.Web;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.ConsoleWriting;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Logging.LogEntries;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Screenshots;
using Oblatix.ManicTime.Shared.StartupServices;
using Microsoft.Extensions.DependencyInjection;

namespace Server.Shell
{
    public class WebHostController
    {
        private readonly GlobalAppSettings _appSettings;
        private readonly FileLoggerWriter _fileLoggerWriter;
        private readonly Func<TimeSpan> _getAppTime;

        private IServiceProvider _serviceProvider;
        private IWebHost _webHost;
        private StartupServiceController _startupServiceController;

        public WebHostController(GlobalAppSettings appSettings, FileLoggerWriter fileLoggerWriter, Func<TimeSpan> getAppTime)
        {
            _appSettings = appSettings;
            _fileLoggerWriter = fileLoggerWriter;
            _getAppTime = getAppTime;
        }

        public void Stop(string reason)
        {
            try
            {
                using (Profiler.NewTask("WebHostController.Stop"))
                {
                    ExecuteAndLogError(() =>
                    {
                        // With no host, for example when Initialize failed before resolving it,
                        // only a stopping message is logged and the remaining steps still run.
                        if (_webHost == null)
                        {
                            ApplicationLog.WriteInfo("Stopping server (" + reason + ")...");
                            return;
                        }

                        _webHost.Stop(reason);
                    });

                    ExecuteAndLogError(() =>
                    {
                        // The host is disposed and cleared only if it implements IDisposable;
                        // otherwise _webHost stays set.
                        if (_webHost is IDisposable disposable)
                        {
                            disposable.Dispose();
                            _webHost = null;
                        }
                    });

                    ExecuteAndLogError(() =>
                    {
                        using var cancellationTokenSource = new CancellationTokenSource();
                        // The services get one minute for their own shutdown, while this
                        // three-minute token limits the blocking Wait. On timeout, Wait throws
                        // OperationCanceledException, which ExecuteAndLogError logs.
                        cancellationTokenSource.CancelAfter(TimeSpan.FromMinutes(3));

                        // The null-conditional skips the whole chain, including Wait, when
                        // Initialize never created the controller.
                        _startupServiceController?.StopAllServicesAsync(TimeSpan.FromMinutes(1), cancellationTokenSource.Token)
                                                 .Wait(cancellationTokenSource.Token);
                    });
                }

                ExecuteAndLogError(() => ProfilerController.Stop(_getAppTime));
            }
            finally
            {
                ConsoleWriter.Info("ManicTime Server " 
                                   + Oblatix.ManicTime.Shared.SystemInformation.SystemInfo
                                                           .Current
                                                           .ApplicationVersionString
                                   + " stopped.");
            }
        }

        /// <summary>
        /// Catches and logs every exception so that one failing shutdown step does not stop the
        /// next.
        /// </summary>
        private void ExecuteAndLogError(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }
        }

        public string Initialize<TStartup>(ServerStartupArguments startupArguments, Assembly[] additionalControllerAssemblies, bool start) where TStartup : class
        {
            if (_serviceProvider != null)
                throw new InvalidOperationException("Already initialized.");

            // Relative paths used later resolve against the main assembly's folder, not the
            // directory the process was launched from.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(MainAssembly.Current.Location));

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                WindowsServiceHelper.Initialize(_appSettings);

            FileServer.Initialize(_appSettings);

            // One snapshot supplies both the directories and the minimum date logged in the
            // finally block, so both use the same settings.
            IGlobalAppSettingsSnapshot snapshot = _appSettings.GetSnapshot();

            EnsureDirectoryExists(snapshot.DataDir());
            EnsureDirectoryExists(snapshot.LogsDir());

            try
            {
                Console.WriteLine("ManicTime Server " 
                                  + Oblatix.ManicTime.Shared.SystemInformation.SystemInfo
                                                          .Current
                                                          .ApplicationVersionString
                                  + " started.");

                StorageConfigurationStartupService.DefaultProviderName = "SQLite";
                ScreenshotStorageConfigurationService.DefaultProviderName = "LocalDisk";

                _serviceProvider = AutofacConfiguratorFactory.Create(_appSettings, startupArguments)
                                   .Configure();

                _startupServiceController = _serviceProvider.GetRequiredService<StartupServiceController>();
                // Startup services run synchronously and must finish before the web host is
                // resolved and initialized; if one fails, the exception leaves Initialize.
                _startupServiceController.StartAllServicesAsync(CancellationToken.None).GetAwaiter().GetResult();

                _webHost = _serviceProvider.GetRequiredService<IWebHost>();

                _webHost.Initialize<TStartup>(additionalControllerAssemblies, _fileLoggerWriter);

                // When start is false or Start returns false, the result is null even though the
                // host is initialized.
                return start && _webHost.Start() ? _webHost.Url : null;
            }
            finally
            {
                // The finally block logs these environment details even when startup throws, after
                // which the exception propagates.
                ApplicationLog.WriteInfo("Interactive: " + Environment.UserInteractive);
                ApplicationLog.WriteInfo("Host environment type: " + HostEnvironment.Type);

                DateTime? minDate = snapshot.MinActivityDate();

                if (minDate.HasValue)
                    ApplicationLog.WriteInfo("Minimum activity date: {0}", minDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            }
        }

        public void Shutdown()
        {
            ApplicationLog.WriteInfo(new ApplicationStopLogEntry());
        }

        private static void EnsureDirectoryExists(string path)
        {
            if (Directory.Exists(path) == false)
            {
                Console.WriteLine("Creating directory: {0}", path);
                Directory.CreateDirectory(path);
            }
        }
    }
}
