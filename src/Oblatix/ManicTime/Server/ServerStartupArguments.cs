using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Configuration;

namespace Oblatix.ManicTime.Server;

/// <summary>
/// The parsed command line: an optional command (addadmin -u &lt;email&gt; -p &lt;password&gt;),
/// --json for JSON console output, and settings as --Name=value, which override the configuration.
/// </summary>
public class ServerStartupArguments
{
    public string? Command { get; private set; }
    public string? Username { get; private set; }
    public string? Password { get; private set; }
    public bool JsonOutput { get; private set; }
    public Dictionary<string, string?> Settings { get; } = new(StringComparer.OrdinalIgnoreCase);

    public static ServerStartupArguments Parse(string[] args)
    {
        var arguments = new ServerStartupArguments();
        for (var i = 0; i < args.Length; i++)
        {
            var arg = args[i];
            if (arg == "-u" && i + 1 < args.Length)
                arguments.Username = args[++i];
            else if (arg == "-p" && i + 1 < args.Length)
                arguments.Password = args[++i];
            else if (arg == "--json")
                arguments.JsonOutput = true;
            else if (arg.StartsWith("--") && arg.Contains('='))
                arguments.Settings[arg[2..arg.IndexOf('=')]] = arg[(arg.IndexOf('=') + 1)..];
            else if (arguments.Command == null && !arg.StartsWith('-'))
                arguments.Command = arg;
            else
                throw new ArgumentException($"Unknown argument: {arg}");
        }

        return arguments;
    }

    /// <summary>appsettings.json beside the program, then environment variables, then these settings.</summary>
    public IConfiguration BuildConfiguration()
    {
        return new ConfigurationBuilder()
            .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"), optional: true)
            .AddEnvironmentVariables()
            .AddInMemoryCollection(Settings)
            .Build();
    }
}
