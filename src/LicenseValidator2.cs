using System;
using Autofac;
using Oblatix.ManicTime.Server.Licensing;
using Oblatix.ManicTime.Shared.AppSettings;

internal class LicenseValidator2 : LicenseValidator
{
    readonly FileLicenseProvider _licenseUtilities;
    readonly GlobalAppSettings _globalAppSettings;

    const string mode = "SimpleOfflineLicenseV3";

    public LicenseValidator2(FileLicenseProvider licenseUtilities, GlobalAppSettings globalAppSettings)
    {
        _licenseUtilities = licenseUtilities;
        _globalAppSettings = globalAppSettings;
    }
    public LicenseInfo GetLicenseInfo(string productName, string licenseText)
    {
        var today = _globalAppSettings.GetSnapshot(null, false).Get<DateOnly>(GlobalAppSetting.AppFirstStartupDate);
        var license = _licenseUtilities.InitializeAndGetLicense(mode, licenseText);
        if (license is null)
        {
            return null;
        }

        var expireDateBase64 = new LicenseKeyData(license.LicenseName);

        if (expireDateBase64.Checksum != CryptoUtilities.ComputeHashBucket(productName).PadLeft(3, ' '))
        {
            return null;
        }

        return new LicenseInfo(expireDateBase64.ExpiryDate < today, expireDateBase64.ExpiryDate, expireDateBase64.OptionalCount, LicenseKeyHashGenerator.GenerateHash(licenseText));
    }

    class LicenseKeyData
    {
        public string Checksum { get; }
        public DateOnly ExpiryDate { get; }
        public int? OptionalCount { get; }
     
        public LicenseKeyData(string expireDateBase64)
        {
            Checksum = expireDateBase64.Substring(0, 3);
            ExpiryDate = new DateOnly(1753, 1, 1).AddDays(Decode(expireDateBase64.Substring(3, 3)));
            OptionalCount = expireDateBase64.Length != 10 ? null : Decode4Bytes(expireDateBase64.Substring(6, 4));
        }

        static int Decode(string expireDateBase64)
        {
            var values = HexDecoder.HexToBytes(expireDateBase64);
            return (values[0] * 23 * 23 ) + (values[1] * 23) + values[2];
        }

        static int Decode4Bytes(string expireDateBase64)
        {
            var values = HexDecoder.HexToBytes(expireDateBase64);
            return (values[0] * 23 * 23 * 23) + (values[1] * 23 * 23) + (values[2] * 23) + values[3];
        }
    }
}
