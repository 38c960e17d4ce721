using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.Data;
using Oblatix.ManicTime.Server.Security;

namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// The server's settings: values of its configuration, and values stored per scope in the server
/// database as JSON.
/// </summary>
public class GlobalAppSettings
{
    private readonly IConfiguration _configuration;
    private readonly ServerDatabase _database;

    /// <summary>
    /// DataDir reads only configuration, which lets the global snapshot be taken before _database
    /// is assigned. DeploymentFileUtil.DataDir is static, so the last instance built sets it for
    /// the whole process.
    /// </summary>
    public GlobalAppSettings(IConfiguration configuration)
    {
        _configuration = configuration;
        var dataDir = GetSnapshotForGlobalScope().DataDir();
        _database = new ServerDatabase(dataDir);
        DeploymentFileUtil.DataDir = dataDir;
    }

    /// <summary>The scopes of the current user context; the global scope where there is none.</summary>
    private static SettingsScope[] CurrentScopes => CurrentUserContext.Value?.Scopes ?? [SettingsScopes.Global];

    /// <summary>
    /// Uses the current user context's scopes, or the global scope when there is none.
    /// </summary>
    public IGlobalAppSettingsSnapshot GetSnapshot() => GetSnapshot(null, true);

    /// <summary>
    /// With includeUserScope false, the given scopes are ignored and only the global scope is read.
    /// </summary>
    public IGlobalAppSettingsSnapshot GetSnapshot(SettingsScope[]? scopes, bool includeUserScope)
    {
        return new Snapshot(_configuration, _database, includeUserScope ? scopes ?? CurrentScopes : [SettingsScopes.Global]);
    }

    public IGlobalAppSettingsSnapshot GetSnapshotForGlobalScope() => GetSnapshot(null, false);

    public Task<IGlobalAppSettingsUpdater> GetUpdaterForGlobalScopeAsync(CancellationToken cancellationToken = default)
    {
        return GetUpdaterAsync([SettingsScopes.Global], cancellationToken);
    }

    /// <summary>
    /// Writes to the narrowest scope of the current context and cannot be cancelled.
    /// </summary>
    public Task<IGlobalAppSettingsUpdater> GetUpdaterAsync() => GetUpdaterAsync(CurrentScopes, CancellationToken.None);

    /// <summary>
    /// Only the last, narrowest scope is written. For SettingsScopes.User(5) that is User:5. An
    /// empty array throws IndexOutOfRangeException.
    /// </summary>
    public Task<IGlobalAppSettingsUpdater> GetUpdaterAsync(SettingsScope[] scopes, CancellationToken cancellationToken)
    {
        return Task.FromResult<IGlobalAppSettingsUpdater>(new Updater(_database, scopes[^1]));
    }

    /// <summary>
    /// Stored scope name, for example "User:42".
    /// </summary>
    private static string ScopeName(SettingsScope scope) => scope.Type + ":" + scope.Id;

    private static Dictionary<string, string> Load(ServerDatabase database, SettingsScope scope)
    {
        // ToDictionary throws if one scope holds the same key twice.
        return database.Query("SELECT Key, Value FROM AppSettings WHERE Scope = @scope", r => (Key: r.GetString(0), Value: r.GetString(1)), ("@scope", ScopeName(scope)))
            .ToDictionary(x => x.Key, x => x.Value);
    }

    private static T Deserialize<T>(Dictionary<string, string> values, string key)
    {
        // A missing key gives default(T), null for reference types.
        return values.TryGetValue(key, out var json) ? JsonConvert.DeserializeObject<T>(json)! : default!;
    }

    private class Snapshot(IConfiguration configuration, ServerDatabase database, SettingsScope[] scopes) : IGlobalAppSettingsSnapshot
    {
        /// <summary>
        /// Filled once per snapshot, so later commits are not seen by this snapshot.
        /// </summary>
        private Dictionary<string, string>? _values;

        public IConfiguration Configuration => configuration;

        public T Get<T>(GlobalAppSetting setting) => Get<T>(setting.ToString());

        /// <summary>
        /// Scopes are read in order and the last value wins. With User(5), a User:5 value overrides
        /// the Global one.
        /// </summary>
        public T Get<T>(string key)
        {
            // Read on first use, so a snapshot can be taken before the database exists.
            _values ??= scopes.SelectMany(scope => Load(database, scope))
                .GroupBy(x => x.Key)
                .ToDictionary(g => g.Key, g => g.Last().Value);
            return Deserialize<T>(_values, key);
        }
    }

    /// <summary>
    /// Loads one scope once, in the constructor, and writes back only that scope.
    /// </summary>
    private class Updater : IGlobalAppSettingsUpdater
    {
        private readonly ServerDatabase _database;
        private readonly SettingsScope _scope;
        private readonly Dictionary<string, string> _values;
        /// <summary>
        /// Only changed keys are written on commit. Deleted keys are tracked too, so they become
        /// DELETE statements.
        /// </summary>
        private readonly HashSet<string> _changedKeys = new();

        public Updater(ServerDatabase database, SettingsScope scope)
        {
            _database = database;
            _scope = scope;
            _values = Load(database, scope);
        }

        public T Get<T>(string key) => Deserialize<T>(_values, key);

        public void Set<T>(string key, T value)
        {
            // A null value is stored as JSON null, not removed.
            _values[key] = JsonConvert.SerializeObject(value);
            _changedKeys.Add(key);
        }

        public IEnumerable<string> GetAllRootKeys() => _values.Keys.ToArray();

        public void Delete(string key)
        {
            _values.Remove(key);
            _changedKeys.Add(key);
        }

        /// <summary>
        /// All changes go in one transaction. Changed keys are cleared only after it commits, so a
        /// commit that throws can be retried.
        /// </summary>
        public Task CommitAsync(CancellationToken cancellationToken = default)
        {
            using var connection = _database.Open();
            using var transaction = connection.BeginTransaction();
            foreach (var key in _changedKeys)
            {
                using var command = _values.TryGetValue(key, out var value)
                    ? ServerDatabase.CreateCommand(connection, "INSERT OR REPLACE INTO AppSettings (Scope, Key, Value) VALUES (@scope, @key, @value)", ("@scope", ScopeName(_scope)), ("@key", key), ("@value", value))
                    : ServerDatabase.CreateCommand(connection, "DELETE FROM AppSettings WHERE Scope = @scope AND Key = @key", ("@scope", ScopeName(_scope)), ("@key", key));
                command.ExecuteNonQuery();
            }

            transaction.Commit();
            _changedKeys.Clear();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Holds no connection between calls, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
