/*
 * Runs the server as a Windows service. OnStart returns at once while Initialize runs on a
 * thread-pool task, and any startup exception is only logged. OnStop cancels the token source and
 * stops the controller. LogError ignores failures of logging itself, so neither callback throws
 * because of the log.
 */
using System;
using System.Runtime.Versioning;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.Host.WindowsService;
using Oblatix.ManicTime.Shared.Logging;

namespace Server.Shell
{
    [SupportedOSPlatform("windows")]
    public class WebHostService : ServiceBase
    {
        private readonly WebHostController _webHostController;
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        public WebHostService(WebHostController webHostController)
        {
            _webHostController = webHostController;
            ServiceName = WindowsServiceHelper.ServiceName;
        }

        protected override void OnStart(string[] args)
        {
            Task.Run(() =>
            {
                try
                {
                    // An empty array passes no additional controller assemblies.
                    _webHostController.Initialize<Startup>(ServerStartupArguments.Parse(args), [], start: true);
                }
                catch (Exception ex)
                {
                    LogError(ex);
                }
            });
        }

        protected override void OnStop()
        {
            try
            {
                _cancellationTokenSource.Cancel();
                // Stop can run while the OnStart task is still initializing; it tolerates a null
                // host and a null startup controller.
                _webHostController.Stop("Windows service stop command received");
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }

        private void LogError(Exception ex)
        {
            try
            {
                ApplicationLog.WriteError(ex);
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
