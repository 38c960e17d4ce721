using Microsoft.ApplicationInsights.AspNetCore.Extensions;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Builder;
using System;
using System.Linq;
using Oblatix.ManicTime.Shared;
using Microsoft.ApplicationInsights.Extensibility.Implementation;
using Oblatix.ManicTime.Shared.Helpers;

namespace Oblatix.ManicTime.Server.AppInsights;

public static class AppInsightsConfigurationExtensions
{
    /// <summary>
    /// Configures sampling for Application Insights: logs/requests/dependencies/events will be tracked for only specified percent of real-world use.
    /// </summary>
    /// <param name="app">Application builder</param>
    public static IApplicationBuilder ConfigureAppInsights(this IApplicationBuilder app)
    {
        // Reads the bound sampling options. Nothing is configured unless Percentage is within
        // 0..100.
        var settings = app.ApplicationServices.GetService<IOptions<AppInsightsSamplingSettings>>().Value;

        IApplicationBuilder ConfigureAppInsights(AppInsightsSamplingSettings settings, IApplicationBuilder app)
        {
            var telemetryConfiguration = app.ApplicationServices.GetService<TelemetryConfiguration>();

            var builder = telemetryConfiguration.DefaultTelemetrySink.TelemetryProcessorChainBuilder;

            // The exclusion processor is added ahead of sampling so it can raise an item's
            // percentage to 100 before the sampler sees it.
            if (settings.ExcludedCategories is not null || settings.ExcludedMinSeverityLevel.HasValue)
            {
                // custom processor that overrides existing sampling percentage to 100 (sample everything) only if 
                // current telemetry is ILogger<> (context CategoryName) logs
                builder.Use(next => new ExtendedSamplingTelemetryProcessor(next, settings.ExcludedCategories, settings.ExcludedMinSeverityLevel));
            }

            // UseSampling takes the excluded types as one semicolon-separated string, e.g. ["A","B"]
            // becomes "A;B".
            var excludedTypes = settings.ExcludedTypes is null ? null : string.Join(";", settings.ExcludedTypes);
            // configure percentage based sampling
            builder.UseSampling(settings.Percentage.Value, excludedTypes: excludedTypes); // if for some reason percentage will not be set you will get an exception

            // there is no other way to add enabled/disabled telemetry processor
            builder.Build();

            // Logs the effective settings as JSON once the processor chain has been built.
            app.ApplicationServices.GetService<ILoggerFactory>().CreateLogger(typeof(AppInsightsConfigurationExtensions).FullName).LogInformation("Sampling enabled: " + settings.ToJson());

            return app;
        }

        // A null Percentage fails both comparisons, so sampling is then left unconfigured rather
        // than throwing.
        if (settings.Percentage >= 0 && settings.Percentage <= 100)
        {
            ConfigureAppInsights(settings, app);
        }

        return app;
    }
}


public class AppInsightsSamplingSettings
{
    /// <summary>
    /// Sampling percentage 0-100
    /// </summary>
    public double? Percentage { get; set; }

    /// <summary>
    /// SeverityLevel used to exclude specific telemetries from sampling and set 100 % figure
    /// </summary>
    public SeverityLevel? ExcludedMinSeverityLevel { get; set; }

    /// <summary>
    /// List of strings. Telemetry is dependency type eg.: Microsoft.Data.SqlClient.SqlCommand, Microsoft.Data.SqlClient.SqlConnection
    /// </summary>
    public string[] ExcludedTypes { get; set; }


    /// <summary>
    /// List of string with context CategoryName values of Log and Dependency telemetries that should be excluded from sampling
    /// </summary>
    public string[] ExcludedCategories { get; set; }
}

/// <summary>
/// Extended sampling telemetry processor. Excludes specified telemetries from sampling.
/// </summary>
public class ExtendedSamplingTelemetryProcessor : ITelemetryProcessor
{
    private readonly ITelemetryProcessor _next;
    private readonly string[] _excludedCategories;
    private readonly SeverityLevel? _excludedMinSeverityLevel;

    public ExtendedSamplingTelemetryProcessor(ITelemetryProcessor next, string[] excludedCategories, SeverityLevel? excludedMinSeverityLevel)
    {
        _next = next ?? throw new ArgumentNullException(nameof(next));
        _excludedCategories = excludedCategories;
        _excludedMinSeverityLevel = excludedMinSeverityLevel;
    }

    public void Process(ITelemetry telemetry)
    {
        // Only telemetry that supports sampling can be marked. All other items pass through
        // unchanged.
        if (telemetry is ISupportSampling supportSampling)
        {
            // Overriding existing sampling percentage to 100 
            // This will prevent discarding this specific telemetry-item.
            // Only if telemetry is severity based or was contextually an ILogger<TCategoryName> (context CategoryName).
            if (IsExcludedSeverityLevel(telemetry) || IsExcludedCategory(telemetry))
            {
                // At 100 percent the downstream sampler keeps this item.
                supportSampling.SamplingPercentage = 100;
            }
        }

        _next.Process(telemetry);
    }

    private bool IsExcludedSeverityLevel(ITelemetry telemetry)
    {
        if (_excludedMinSeverityLevel != null)
        {
            if (telemetry is TraceTelemetry trace)
            {
                // Applies only to traces. For example, with Warning as the minimum, both Warning
                // and Error traces are kept.
                return trace.SeverityLevel >= _excludedMinSeverityLevel;
            }
        }

        return false;
    }


    private bool IsExcludedCategory(ITelemetry telemetry)
    {
        // A null or empty category list disables this check.
        if (_excludedCategories?.Any() == true)
        {
            // Needs a non-blank CategoryName property, which is only checked on telemetry that
            // exposes properties.
            if (telemetry is ISupportProperties supportProps && supportProps.Properties.TryGetValue("CategoryName", out String categoryName))
            {
                if (!String.IsNullOrWhiteSpace(categoryName))
                {
                    // Prefix match ignoring case, e.g. "Oblatix.ManicTime" matches
                    // "oblatix.manictime.server.Foo".
                    return _excludedCategories.Any(c =>
                        categoryName.StartsWith(c, StringComparison.OrdinalIgnoreCase));
                }
            }
        }

        return false;
    }
}
