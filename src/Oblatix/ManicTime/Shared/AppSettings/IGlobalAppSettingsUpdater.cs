using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// Changes the values of the narrowest of its scopes. Nothing is written before CommitAsync.
/// </summary>
public interface IGlobalAppSettingsUpdater : IDisposable
{
    T Get<T>(string key);

    void Set<T>(string key, T value);

    IEnumerable<string> GetAllRootKeys();

    void Delete(string key);

    Task CommitAsync(CancellationToken cancellationToken = default);
}
