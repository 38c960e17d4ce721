using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.ClientSettings.Dto;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Server.Tests;

public class SettingsTests
{
    [Fact]
    public async Task UserScopeValueWinsForThatUserOnly_AndNothingIsWrittenBeforeCommit()
    {
        using var composition = new Composition();
        var settings = composition.Settings;

        using (var global = await settings.GetUpdaterForGlobalScopeAsync())
        {
            global.Set("Color", "blue");
            await global.CommitAsync();
        }

        using (var user = await settings.GetUpdaterAsync(SettingsScopes.User(1), CancellationToken.None))
        {
            user.Set("Color", "red");
            // Before commit the user value is not seen; the global value still applies.
            Assert.Equal("blue", settings.GetSnapshot(SettingsScopes.User(1), true).Get<string>("Color"));
            await user.CommitAsync();
        }

        // With true the user scope's value is laid over the global one, and for that user only.
        // With false, or with no scope, only the global value applies.
        Assert.Equal("red", settings.GetSnapshot(SettingsScopes.User(1), true).Get<string>("Color"));
        Assert.Equal("blue", settings.GetSnapshot(SettingsScopes.User(2), true).Get<string>("Color"));
        Assert.Equal("blue", settings.GetSnapshot(SettingsScopes.User(1), false).Get<string>("Color"));
        Assert.Equal("blue", settings.GetSnapshot().Get<string>("Color"));
    }

    [Fact]
    public async Task Delete_RemovesRootKeyOnCommit()
    {
        using var composition = new Composition();
        var settings = composition.Settings;
        using (var user = await settings.GetUpdaterAsync(SettingsScopes.User(1), CancellationToken.None))
        {
            user.Set("A", 1);
            user.Set("B", 2);
            await user.CommitAsync();
        }

        using (var user = await settings.GetUpdaterAsync(SettingsScopes.User(1), CancellationToken.None))
        {
            // Ordered because the order of root keys is not asserted.
            Assert.Equal(new[] { "A", "B" }, user.GetAllRootKeys().Order());
            user.Delete("A");
            await user.CommitAsync();
        }

        using var again = await settings.GetUpdaterAsync(SettingsScopes.User(1), CancellationToken.None);
        Assert.Equal(new[] { "B" }, again.GetAllRootKeys());
        // A deleted key reads as the type's default, 0 here.
        Assert.Equal(0, settings.GetSnapshot(SettingsScopes.User(1), true).Get<int>("A"));
    }

    [Fact]
    public async Task LicenseWriter_StoresTrialInSettingsAndDeploymentFile_ResolverFindsNoLicense()
    {
        using var composition = new Composition();
        // With nothing written yet, no license is found.
        Assert.Null(composition.Get<LicenseResolver>().Resolve());

        // The empty tag combination, formatted, is the trial license. It goes both into the global
        // client settings and into the deployment file.
        await composition.Get<ILicenseWriter>().UpdateLicenseAsync(TagCombination.Empty);

        var trial = TagCombination.Empty.Format();
        Assert.Contains(trial, composition.Settings.GetSnapshotForGlobalScope().GetClientSettings().Global);
        Assert.Equal(trial, composition.Settings.GetSnapshot().GetDeploymentContent()!.Licensing!.License);
    }

    [Fact]
    public void Normalize_FillsServer_HidesPasswordOnlyWhenAsked()
    {
        var shown = new DeploymentFileDto { Server = new ClientSettingsServerDto { Password = "p" } };
        var hidden = new DeploymentFileDto { Server = new ClientSettingsServerDto { Password = "p" } };
        var empty = new DeploymentFileDto();

        // Normalize creates a missing Server. The password is cleared only when the second
        // argument is true.
        DeploymentFileUtil.Normalize(shown, false);
        DeploymentFileUtil.Normalize(hidden, true);
        DeploymentFileUtil.Normalize(empty, false);

        Assert.Equal("p", shown.Server!.Password);
        Assert.Null(hidden.Server!.Password);
        Assert.NotNull(empty.Server);
    }
}
