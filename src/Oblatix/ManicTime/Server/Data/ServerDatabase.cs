using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;

namespace Oblatix.ManicTime.Server.Data;

/// <summary>
/// Opens connections to the server database, &lt;DataDir&gt;/Server.db, and runs commands with their
/// values as parameters.
/// </summary>
public class ServerDatabase(string dataDir)
{
    public SqliteConnection Open()
    {
        // SQLite creates a missing database file but not its folder, so the folder is created
        // first.
        Directory.CreateDirectory(dataDir);
        var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Path.Combine(dataDir, "Server.db") }.ToString());
        connection.Open();
        // The caller owns the open connection and must dispose it.
        return connection;
    }

    public int Execute(string sql, params (string Name, object? Value)[] parameters)
    {
        // Each call opens its own connection, so separate calls share no transaction.
        using var connection = Open();
        using var command = CreateCommand(connection, sql, parameters);
        return command.ExecuteNonQuery();
    }

    public List<T> Query<T>(string sql, Func<SqliteDataReader, T> read, params (string Name, object? Value)[] parameters)
    {
        using var connection = Open();
        using var command = CreateCommand(connection, sql, parameters);
        using var reader = command.ExecuteReader();
        var result = new List<T>();
        while (reader.Read())
            result.Add(read(reader));
        return result;
    }

    public static SqliteCommand CreateCommand(SqliteConnection connection, string sql, params (string Name, object? Value)[] parameters)
    {
        var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var (name, value) in parameters)
            command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        return command;
    }

    /// <summary>Creates the tables that are missing.</summary>
    public void CreateSchema()
    {
        using var stream = typeof(ServerDatabase).Assembly.GetManifestResourceStream("Schema.sql")!;
        Execute(new StreamReader(stream).ReadToEnd());
    }
}
