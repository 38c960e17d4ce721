using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;

namespace Server.Tests;

/// <summary>
/// The program's container, built as the program builds it, over a temporary data folder.
/// </summary>
public sealed class Composition : IDisposable
{
    public string DataDir { get; } = Directory.CreateTempSubdirectory("server-tests").FullName;
    public GlobalAppSettings Settings { get; }
    public IServiceProvider Services { get; }

    public Composition(params string[] settings)
    {
        // The cipher refuses to work before its key is set, and the container's startup services
        // may encrypt, so key and IV come first.
        CipherKeyInitializer.InitializeKey();
        CipherKeyInitializer.InitializeIv();
        // The temporary data folder comes first; settings passed by a test follow it.
        var arguments = ServerStartupArguments.Parse([$"--DataDir={DataDir}", .. settings]);
        Settings = new GlobalAppSettings(arguments.BuildConfiguration());
        Services = AutofacConfiguratorFactory.Create(Settings, arguments).Configure();
        // All startup services are started synchronously, so the database and files exist before a
        // test uses the container.
        Get<StartupServiceController>().StartAllServicesAsync(CancellationToken.None).GetAwaiter().GetResult();
    }

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    public void Dispose()
    {
        (Services as IDisposable)?.Dispose();
        // Pooled SQLite connections keep the database file open, which would make deleting the
        // folder fail.
        SqliteConnection.ClearAllPools();
        Directory.Delete(DataDir, true);
    }
}
