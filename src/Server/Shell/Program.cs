using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Server.Users;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.ConsoleWriting;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;

namespace Server.Shell
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Started first, so the logged application time covers configuration too.
            var appTime = Stopwatch.StartNew();
            var arguments = ServerStartupArguments.Parse(args);
            // Runs before the command check, so addadmin also gets settings, the log file and the
            // cipher key and IV.
            var (settings, fileLoggerWriter) = Configure(arguments);

            // Commands return without starting the web host.
            if (arguments.Command == "addadmin")
                return AddAdminAsync(settings, arguments).GetAwaiter().GetResult();
            if (arguments.Command != null)
            {
                Console.Error.WriteLine($"Unknown command: {arguments.Command}");
                return 1;
            }

            var controller = new WebHostController(settings, fileLoggerWriter, () => appTime.Elapsed);
            // Same test as HostEnvironment.Type: the Windows service manager starts the process
            // non-interactive.
            if (OperatingSystem.IsWindows() && !Environment.UserInteractive)
            {
                // Blocks until the service stops.
                ServiceBase.Run(new WebHostService(controller));
                return 0;
            }

            using var stopped = new ManualResetEventSlim();
            void OnSignal(PosixSignalContext context)
            {
                // Cancelling keeps the runtime from ending the process at once, so the stop and
                // shutdown below still run.
                context.Cancel = true;
                stopped.Set();
            }

            using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, OnSignal);
            using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, OnSignal);

            // A signal before this point has already set the event, so Wait then returns at once.
            var url = controller.Initialize<Startup>(arguments, [], start: true);
            ConsoleWriter.Info("Listening on " + url + ". Press Ctrl+C to stop.");
            stopped.Wait();
            controller.Stop("Ctrl+C or SIGTERM received");
            controller.Shutdown();
            return 0;
        }

        /// <summary>The settings, console output, log file and ciphers that every start sets up.</summary>
        internal static (GlobalAppSettings Settings, FileLoggerWriter FileLoggerWriter) Configure(ServerStartupArguments arguments)
        {
            var settings = new GlobalAppSettings(arguments.BuildConfiguration());
            // Chosen before anything writes to the console.
            ConsoleWriter.Output = arguments.JsonOutput ? new JsonSerializedConsoleWriterOutput() : new PlainConsoleWriterOutput();
            var fileLoggerWriter = new FileLoggerWriter(settings.GetSnapshotForGlobalScope().LogsDir());
            // From here on ApplicationLog writes; entries before this are dropped.
            ApplicationLog.Writer = fileLoggerWriter;
            CipherKeyInitializer.InitializeKey();
            CipherKeyInitializer.InitializeIv();
            return (settings, fileLoggerWriter);
        }

        /// <summary>addadmin -u &lt;email&gt; -p &lt;password&gt;: makes the ManicTime user an administrator, creating it when missing.</summary>
        private static async Task<int> AddAdminAsync(GlobalAppSettings settings, ServerStartupArguments arguments)
        {
            // Any other authentication type, or a missing -u or -p, prints usage and returns 1.
            if (settings.GetSnapshotForGlobalScope().AuthenticationType() != "ManicTime" || arguments.Username == null || arguments.Password == null)
            {
                Console.Error.WriteLine("Usage, with ManicTime authentication: addadmin -u <email> -p <password>");
                return 1;
            }

            // The full service container, without a web host.
            var services = AutofacConfiguratorFactory.Create(settings, arguments).Configure();
            try
            {
                // Startup services run first, so the schema exists before users are read.
                await services.GetRequiredService<StartupServiceController>().StartAllServicesAsync(CancellationToken.None);
                var userService = services.GetRequiredService<UserService>();
                var user = await userService.GetAsync(userService.CreateUserSource(arguments.Username), CancellationToken.None);
                // A new user is created locked with a lock secret, then unlocked with that same
                // secret, which sets the password, a fresh token and a cookie secret.
                if (user == null)
                {
                    var tokens = services.GetRequiredService<TokenGenerator>();
                    var lockSecret = tokens.Generate();
                    await userService.CreateUserAsync(userService.CreateUserSource(arguments.Username, lockSecret: lockSecret), CancellationToken.None);
                    user = await userService.UnlockUserAsync(userService.CreateUserSource(arguments.Username, null, arguments.Password, tokens.Generate(), tokens.Generate(), lockSecret), CancellationToken.None);
                }

                // An existing user keeps its password, and -p goes unused; only the role is added.
                await services.GetRequiredService<ServerRoleDatabase>().AddUserToServerRoleAsync(ServerRoleDatabase.Administrator, user!.UserId, CancellationToken.None);
                ConsoleWriter.Info($"{arguments.Username} is an administrator.");
                return 0;
            }
            catch (ArgumentException ex)
            {
                // Argument errors give their message and exit code 1; other exceptions propagate.
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
            finally
            {
                (services as IDisposable)?.Dispose();
            }
        }
    }
}
