/*
 * Checks a combined license pair and then stores the formatted license twice, first in a
 * deployment file and then in the global client settings. Validation runs before either write.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.ClientSettings.Dto;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;

class LicenseSettingsUpdater : ILicenseWriter
{
    public LicenseSettingsUpdater(GlobalAppSettings globalAppSettings, LicenseValidator licenseValidator)
    {
        this.globalAppSettings = globalAppSettings;
        this.licenseValidator = licenseValidator;
    }

    private readonly GlobalAppSettings globalAppSettings;
    private readonly LicenseValidator licenseValidator;

    public async Task UpdateLicenseAsync(TagCombination request, CancellationToken token = default)
    {
        // Only combined requests are validated; every other kind is saved without a check.
        if (request.Kind == CombinationKind.Combined)
        {
            LicenseInfo licenseInfo = licenseValidator.GetLicenseInfo(request.First, request.Second);
            // A null result means the pair is rejected, and throwing here stops both saves below.
            if (licenseInfo == null)
                throw new InvalidOperationException(StringTable.Get(35900));
        }

        var licensing = new ClientSettingsLicensingDto
        {
            License = request.Format()
        };

        // The file is written before the settings update, so a failure later in the method leaves
        // it already changed.
        DeploymentFileUtil.Save(licensing);

        using (IGlobalAppSettingsUpdater updater = await globalAppSettings.GetUpdaterForGlobalScopeAsync(token).ConfigureAwait(false))
        {
            var clientSettings = updater.GetClientSettings();
            // Copies the settings record and replaces only Global, storing the licensing DTO under
            // one key.
            updater.SetClientSettings(clientSettings with
            {
                Global = new DynamicSettings(clientSettings.Global).Update(StringTable.Get(35857), (object)licensing).Serialize()
            });
            await updater.CommitAsync(token).ConfigureAwait(false);
        }
    }
}
