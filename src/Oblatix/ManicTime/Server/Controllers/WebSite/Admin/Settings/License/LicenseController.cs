/*
 * Serves the admin license settings endpoints: reading the current license, checking a candidate
 * name and key, and saving a license or a trial. Each action first checks the caller's token for
 * EditSettings. The two reads answer an unauthorized caller with an empty result, while saving
 * throws. Reads use the resolver, checks use the validator and saves use the writer, all resolved
 * from the service provider in the constructor.
 */
using Oblatix.ManicTime.Server.Security;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.License;

[Route("ui-api/license")]
public class LicenseController : Controller
{
    private readonly LicenseValidator _licenseDataProvider;
    private readonly LicenseResolver _licenseReader;
    private readonly ILicenseWriter _licenseWriter;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

    public LicenseController(IServiceProvider serviceProvider, IAuthorizationTokenAccessor authorizationTokenAccessor)
    {
        _licenseDataProvider = serviceProvider.GetRequiredService<LicenseValidator>();
        _licenseReader = serviceProvider.GetRequiredService<LicenseResolver>();
        _licenseWriter = serviceProvider.GetRequiredService<ILicenseWriter>();
        _authorizationTokenAccessor = authorizationTokenAccessor;
    }

    [Authorize]
    [HttpGet]
    public LicenseViewModel? Get()
    {
        if (!_authorizationTokenAccessor.Token.IsAuthorized(Operation.EditSettings)) return null;

        var license = _licenseReader.Resolve();
        if (license == null) return null;

        // A Core combination is shown as a trial with only the user limit. Any other kind is shown
        // as a full license: the first part becomes the name, the second part the key, the
        // licensee name goes into LicenseKeyHash, and the expiry date becomes a DateTime at
        // midnight.
        if (license.License.Kind == CombinationKind.Core)
            return new LicenseViewModel
            {
                LicenseType = "trial",
                Quantity = license.LicenseKeyData.MaxUsers
            };
        else
            return new LicenseViewModel
            {
                LicenseType = "license",
                LicenseName = license.License.First,
                LicenseKey = license.License.Second,
                FreeUpgradeExpirationDate = license.LicenseKeyData.ExpiresOn?.ToDateTime(TimeOnly.MinValue),
                Quantity = license.LicenseKeyData.MaxUsers,
                LicenseKeyHash = license.LicenseKeyData.LicenseeName,
            };
    }

    [Authorize]
    [HttpGet]
    [Route("check")]
    public LicenseCheckResult Check(string licenseName, string licenseKey)
    {
        if (!_authorizationTokenAccessor.Token.IsAuthorized(Operation.EditSettings)) return LicenseCheckResult.Null;

        try
        {
            // Both inputs are trimmed before validation, and a null input stays null. A null
            // license means the pair did not validate.
            var license = _licenseDataProvider.GetLicenseInfo(licenseName?.Trim(), licenseKey?.Trim());

            if (license is null)
                return LicenseCheckResult.InvalidLicenseKey;

            if (license.IsActive)
                return LicenseCheckResult.Expired;

            // On success the error message is null and the date is converted to a DateTime at
            // midnight.
            return new LicenseCheckResult(null, license.ExpiresOn?.ToDateTime(TimeOnly.MinValue), license.MaxUsers);
        }
        catch (Infralution.SHA1EncryptionNotSupportedException)
        {
            // Only this exception is mapped to a result; any other exception propagates to the
            // caller.
            return LicenseCheckResult.SHA1NotSupported;
        }
    }

    [Authorize]
    [HttpPost]
    public async Task Post([FromBody] LicensePostViewModel viewModel, CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditSettings);

        TagCombination license;
        // Only "license" and "trial" lead to a write, and a trial stores the empty combination.
        // Any other type, null included, returns without changing anything.
        switch (viewModel.LicenseType)
        {
            case "license":
                license = TagCombination.Create(viewModel.LicenseName, viewModel.LicenseKey);
                break;
            case "trial":
                license = TagCombination.Empty;
                break;
            default:
                return;
        }

        await _licenseWriter.UpdateLicenseAsync(license, cancellationToken).ConfigureAwait(false);
    }
}
