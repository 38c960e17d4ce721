using System.Net.Http.Headers;
using System.Text;
using Microsoft.Data.Sqlite;
using Oblatix.ManicTime.Server;
using Server.Shell;

namespace Server.Tests;

/// <summary>
/// The web host on 127.0.0.1, started as the program starts it, over a temporary data folder that
/// the addadmin command may prepare first. The console is captured until it stops.
/// </summary>
public sealed class RunningServer : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("server-web-tests").FullName;
    private readonly TextWriter _console = Console.Out;
    public StringWriter ConsoleOutput { get; } = new();
    public string DataDir => Path.Combine(_root, "Data");
    public WebHostController Controller { get; }
    public string Url { get; }

    public RunningServer(bool addAdmin, params string[] args)
    {
        // The console is captured before addadmin, so its output lands in ConsoleOutput too.
        Console.SetOut(ConsoleOutput);
        if (addAdmin)
            Assert.Equal(0, Program.Main(["addadmin", "-u", "admin@example.com", "-p", "secret", $"--DataDir={DataDir}"]));
        // Port 0 lets the system pick a free port. Initialize returns the address actually bound,
        // which Client uses.
        var arguments = ServerStartupArguments.Parse([$"--DataDir={DataDir}", "--Urls=http://127.0.0.1:0", .. args]);
        var (settings, fileLoggerWriter) = Program.Configure(arguments);
        Controller = new WebHostController(settings, fileLoggerWriter, () => TimeSpan.Zero);
        Url = Controller.Initialize<Startup>(arguments, [], start: true);
    }

    public HttpClient Client(string? username = "admin@example.com", string password = "secret")
    {
        var client = new HttpClient { BaseAddress = new Uri(Url) };
        // A null username sends no header, so the request is anonymous. Otherwise Basic auth
        // carries Base64 of UTF-8 "user:password".
        if (username != null)
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)));
        return client;
    }

    public void Stop()
    {
        Controller.Stop("test");
        Controller.Shutdown();
        Console.SetOut(_console);
    }

    public void Dispose()
    {
        // Stop restores Console.Out. If a test already stopped the server, the console no longer
        // matches and Stop is not run twice.
        if (Console.Out == ConsoleOutput)
            Stop();
        // Releases pooled SQLite connections that would keep files in the folder open.
        SqliteConnection.ClearAllPools();
        Directory.Delete(_root, true);
    }
}
