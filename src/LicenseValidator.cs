/// <summary>
/// Validates a license name and key.
/// </summary>
internal interface LicenseValidator
{
    LicenseInfo GetLicenseInfo(string productName, string licenseText);
}
