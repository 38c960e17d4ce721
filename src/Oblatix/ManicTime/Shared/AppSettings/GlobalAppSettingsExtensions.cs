using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.ClientSettings.Dto;
using Oblatix.ManicTime.Shared.Screenshots.Settings;

namespace Oblatix.ManicTime.Shared.AppSettings;

public static class GlobalAppSettingsExtensions
{
    private const string ScreenshotsKey = "Screenshots";
    private const string ClientSettingsKey = "ClientSettings";
    private const string WorkTimeCustomWorkTimeKey = "WorkTimeCustomWorkTime";
    private const string EmailReportsKey = "EmailReports";
    /// <summary>
    /// Used when no screenshot settings are stored: screenshots off.
    /// </summary>
    private static readonly ScreenshotsSettings DefaultScreenshotsSettings = new(false, null, null, null, false);

    public static string DataDir(this IGlobalAppSettingsSnapshot snapshot)
    {
        // A relative path, including the default "Data", is resolved against
        // AppContext.BaseDirectory.
        return Path.GetFullPath(snapshot.Configuration["DataDir"] ?? "Data", AppContext.BaseDirectory);
    }

    public static string LogsDir(this IGlobalAppSettingsSnapshot snapshot)
    {
        // Without LogsDir, logs go to a Logs folder inside DataDir.
        return Path.GetFullPath(snapshot.Configuration["LogsDir"] ?? Path.Combine(snapshot.DataDir(), "Logs"), AppContext.BaseDirectory);
    }

    public static bool MultitenancyEnabled(this IGlobalAppSettingsSnapshot snapshot)
    {
        // False when the setting is absent.
        return snapshot.Configuration.GetValue("MultitenancyEnabled", false);
    }

    public static DateTime? MinActivityDate(this IGlobalAppSettingsSnapshot snapshot)
    {
        // Null when the setting is absent.
        return snapshot.Configuration.GetValue<DateTime?>("MinActivityDate");
    }

    public static ScreenshotsSettings GetScreenshotsSettings(this IGlobalAppSettingsSnapshot snapshot)
    {
        return snapshot.Get<ScreenshotsSettings>(ScreenshotsKey) ?? DefaultScreenshotsSettings;
    }

    public static DeploymentFileDto? GetDeploymentContent(this IGlobalAppSettingsSnapshot snapshot)
    {
        // Read from the data folder on each call, not from stored settings.
        return DeploymentFileUtil.Read(snapshot.DataDir());
    }

    public static ClientSettings GetClientSettings(this IGlobalAppSettingsSnapshot snapshot)
    {
        return snapshot.Get<ClientSettings>(ClientSettingsKey) ?? new ClientSettings(null);
    }

    public static ClientSettings GetClientSettings(this IGlobalAppSettingsUpdater updater)
    {
        return updater.Get<ClientSettings>(ClientSettingsKey) ?? new ClientSettings(null);
    }

    public static void SetClientSettings(this IGlobalAppSettingsUpdater updater, ClientSettings clientSettings)
    {
        updater.Set(ClientSettingsKey, clientSettings);
    }

    public static void SetScreenshotsSettings(this IGlobalAppSettingsUpdater updater, ScreenshotsSettings settings)
    {
        updater.Set(ScreenshotsKey, settings);
    }

    /// <summary>Changes Enabled alone.</summary>
    public static void SetScreenshotsEnabled(this IGlobalAppSettingsUpdater updater, bool enabled)
    {
        // The with expression keeps every other field of the stored or default settings.
        var settings = updater.Get<ScreenshotsSettings>(ScreenshotsKey) ?? DefaultScreenshotsSettings;
        updater.Set(ScreenshotsKey, settings with { Enabled = enabled });
    }

    public static List<CustomWorkTime> GetWorkTimeCustomWorkTime(this IGlobalAppSettingsUpdater updater)
    {
        // Changes to the returned list persist only after SetWorkTimeCustomWorkTime and a commit.
        return updater.Get<List<CustomWorkTime>>(WorkTimeCustomWorkTimeKey) ?? new List<CustomWorkTime>();
    }

    public static void SetWorkTimeCustomWorkTime(this IGlobalAppSettingsUpdater updater, List<CustomWorkTime> customWorkTime)
    {
        updater.Set(WorkTimeCustomWorkTimeKey, customWorkTime);
    }

    /// <summary>Removes the email reports that are sent to the user, and logs how many.</summary>
    public static void CollectUserEmailReportGarbage(this IGlobalAppSettingsUpdater updater, int userId, ILogger logger, TimeProvider timeProvider)
    {
        var reports = updater.Get<List<EmailReport>>(EmailReportsKey);
        // A missing report list counts as zero removed.
        var removed = reports?.RemoveAll(r => r.UserId == userId) ?? 0;
        if (removed == 0)
            return;

        // Written back only when something was removed, so the updater records no change
        // otherwise.
        updater.Set(EmailReportsKey, reports);
        logger.LogInformation("{Count} email reports of user {UserId} removed at {Time}.", removed, userId, timeProvider.GetUtcNow());
    }
}
