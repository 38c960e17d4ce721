/*
 * Turns fixed embedded strings into Triple DES key and IV bytes and decodes base64 key material
 * for XmlEncryptionHelper. TripleDesCipher holds the key and IV in static delegates, so Encrypt
 * and Decrypt throw InvalidOperationException until both InitializeKey and InitializeIv have run.
 * Encrypt turns UTF-8 text into base64 ciphertext and Decrypt reverses it, so only text made by
 * Encrypt under the same key and IV decrypts.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

internal static class CipherKeyInitializer
{
    internal static void InitializeKey()
    {
        // NB keep in mind that when obfuscated these strings become unreadable
        var keyBytes = "{3C4E4C17-65D6-442D-86FE-D66D7DB7EA6B}".ToArray().Select(x => (byte)x).Take(24).ToArray();
        TripleDesCipher.SetKey(keyBytes);

        XmlEncryptionHelper.SetKey(Convert.FromBase64String("PlaceholderXmlKey0000000000000000000000000w="));
    }

    internal static void InitializeIv()
    {
        // Eight bytes are kept because the IV must match the 8-byte Triple DES block size.
        var ivBytes = "{E4B8673F-C55F-461F-96D3-FCD5C8D54FE5}".ToArray().Select(x => (byte)x).Take(8).ToArray();
        TripleDesCipher.SetIv(ivBytes);

        XmlEncryptionHelper.SetIv(Convert.FromBase64String("PlaceholderXmlIv00000w=="));
    }
}

internal static class TripleDesCipher
{
    private static Func<byte[]> _getKey;
    private static Func<byte[]> _getIv;

    internal static void SetKey(byte[] key)
    {
        _getKey = () => key;
    }

    internal static void SetIv(byte[] iv)
    {
        _getIv = () => iv;
    }

    internal static string Encrypt(string plainText)
    {
        ValidateKeyAndIv();

        using (var tripleDes = TripleDES.Create())
        using (var encryptor = tripleDes.CreateEncryptor(_getKey(), _getIv()))
        {
            var plainBytes = Encoding.UTF8.GetBytes(plainText);
            // The default CBC mode with PKCS7 padding rounds the output up to a whole block, e.g.
            // 5 input bytes give 8 and 8 input bytes give 16.
            var encrypted = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);

            return Convert.ToBase64String(encrypted);
        }
    }


    internal static string Decrypt(string encryptedText)
    {
        ValidateKeyAndIv();

        using (var tripleDes = TripleDES.Create())
        using (var decryptor = tripleDes.CreateDecryptor(_getKey(), _getIv()))
        {
            // Text that is not valid base64 throws FormatException here, before any decryption
            // runs.
            var encryptedBytes = Convert.FromBase64String(encryptedText);
            var decryptedBytes = decryptor.TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length);

            return Encoding.UTF8.GetString(decryptedBytes);
        }
    }

    private static void ValidateKeyAndIv()
    {
        if (_getKey == null || _getIv == null)
            throw new InvalidOperationException("Please call InitializeKeyAndIV.");
    }
}
