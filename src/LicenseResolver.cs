/*
 * Turns the globally scoped client licensing settings into an AccountContext. It deserializes the
 * settings, passes the licensing section to DeploymentFileUtil.Save, parses the license string and
 * validates combined values through LicenseValidator.
 */
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.ClientSettings.Dto;
using Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// Reads the licensing settings, parses the license value and validates it.
/// </summary>
internal class LicenseResolver
{
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly LicenseValidator _licenseValidator;

    public LicenseResolver(GlobalAppSettings globalAppSettings, LicenseValidator licenseValidator)
    {
        _globalAppSettings = globalAppSettings;
        _licenseValidator = licenseValidator;
    }

    public AccountContext Resolve()
    {
        var settings = _globalAppSettings
            .GetSnapshotForGlobalScope()
            .GetClientSettings()
            .DeserializeGlobal();

        // The settings or their licensing section may be null. Parse then receives null and
        // returns null, so Resolve returns null.
        ClientSettingsLicensingDto? licensing = settings?.Licensing;
        DeploymentFileUtil.Save(licensing);
        TagCombination? combination = TagCombination.Parse(licensing?.License!);
        if (combination == null)
            return null;

        // A Core value skips validation and returns the shared AccountContext.rhd instance.
        if (combination.Kind == CombinationKind.Core)
            return AccountContext.rhd;

        LicenseInfo? licenseInfo = _licenseValidator.GetLicenseInfo(combination.First, combination.Second);
        if (licenseInfo == null)
            return null;

        return new AccountContext(combination, licenseInfo);
    }
}
