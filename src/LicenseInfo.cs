using System;

/// <summary>
/// Represents the license information returned by a successful license validation.
/// </summary>
/// <param name="IsActive">Whether the license is active.</param>
/// <param name="ExpiresOn">The expiration date of the license, if any.</param>
/// <param name="MaxUsers">The maximum number of users allowed by the license, if any.</param>
/// <param name="LicenseeName">The licensee name.</param>
internal record LicenseInfo(bool IsActive,
                            DateOnly? ExpiresOn,
                            int? MaxUsers,
                            string LicenseeName);
