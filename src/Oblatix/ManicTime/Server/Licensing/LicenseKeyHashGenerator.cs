/*
 * Produces the Base64 text of the MD5 digest of a license key's UTF-8 bytes.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Oblatix.ManicTime.Server.Licensing
{
    /// Generates md5 hash from the given string
    public static class LicenseKeyHashGenerator
    {
        public static string GenerateHash(string licenseKey)
        {
            return Convert.ToBase64String(HashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(licenseKey)));
        }

        /// <summary>
        /// One MD5 instance is shared by every call.
        /// </summary>
        private static readonly HashAlgorithm HashAlgorithm = MD5.Create();
    }
}
