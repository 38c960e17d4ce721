using System;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.License.Infralution;

internal partial class FileLicenseProvider
{
    static FileLicenseProvider()
    {
        _desKey = new byte[] { 0x24, 0xD0, 0x23, 0xD3, 0x69, 0x73, 0xC2, 0x05 };
        _desIV = new byte[] { 0x8E, 0x14, 0xB7, 0x29, 0xF0, 0x63, 0xC5, 0x1D };
    }

    /// <summary>The first <paramref name="version"/> bytes of the SHA-1 of the note.</summary>
    static byte[] DeriveKeyBytes(string note, int version)
    {
        // SHA-1 gives 20 bytes, so version 8 keeps the first 8, and any version above 20 still
        // yields only 20.
        return SHA1.HashData(Encoding.UTF8.GetBytes(note)).Take(version).ToArray();
    }

    /// <summary>Key bytes, count, name and their short hash, encrypted and encoded.</summary>
    string FormatLicenseKey(ReportSettings settings, byte[] keyBytes, byte[] nameBytes, int count)
    {
        // The layout is key bytes, then count as 2 bytes, then name bytes. A count above 65535
        // wraps, so 70000 is stored as 4464.
        var data = keyBytes.Concat(BitConverter.GetBytes((ushort)count)).Concat(nameBytes).ToArray();
        var hash = BitConverter.GetBytes(CryptoUtilities.ComputeShortHash(data));
        return EncryptToString(data.Concat(hash).ToArray(), settings.Kind);
    }

    LicenseInfo2 RetrieveLicense(string licenseKey, LicenseContext context, Type type)
    {
        string text = null;
        // This overload always checks the hash and signature, and it drops the decoded text.
        return RetrieveLicense(licenseKey, context.UsageMode, false, ref text);
    }

    LicenseInfo2 RetrieveLicense(string licenseKey, LicenseUsageMode mode, bool readOnly, ref string text)
    {
        if (string.IsNullOrEmpty(licenseKey) || CurrentLicense == null)
            return null;

        byte[] plain;
        // Only format and cryptographic errors give null here. Any other exception propagates.
        try
        {
            plain = DecryptFromString(licenseKey, CurrentLicense.Kind);
        }
        catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
        {
            return null;
        }

        var keyLength = CurrentLicense.Version;
        // The key bytes need 2 count bytes and 2 hash bytes after them, while the name may be
        // empty. Version 8 needs at least 12 bytes.
        if (plain.Length < keyLength + 4)
            return null;

        var keyBytes = plain.Take(keyLength).ToArray();
        int count = BitConverter.ToUInt16(plain, keyLength);
        var data = plain.Take(plain.Length - 2).ToArray();
        text = Encoding.UTF8.GetString(data, keyLength + 2, data.Length - keyLength - 2);

        // With readOnly, count and text are returned without the hash or signature check.
        if (!readOnly)
        {
            if (BitConverter.ToUInt16(plain, plain.Length - 2) != CryptoUtilities.ComputeShortHash(data))
                return null;

            try
            {
                if (!CryptoUtilities.VerifySignatureSha1(CurrentLicense.CryptoProvider, PadDESKeyIfNecessary(keyBytes), CurrentLicense.Certificate))
                    return null;
            }
            catch (CryptographicException ex)
            {
                throw new SHA1EncryptionNotSupportedException(ex.Message, ex);
            }
        }

        return new LicenseInfo2(licenseKey, count, text);
    }
}
