using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

internal static class CipherKeyInitializer
{
    internal static void InitializeKey()
    {
        // NB keep in mind that when obfuscated these strings become unreadable
        var keyStr = "{3C4E4C17-65D6-442D-86FE-D66D7DB7EA6B}".ToArray().Select(x => (byte)x).Take(24).ToArray();
        TripleDesCipher.SetKey(keyStr);

        XmlEncryptionHelper.SetKey(Convert.FromBase64String("PlaceholderXmlKey0000000000000000000000000w="));
    }

    internal static void InitializeIv()
    {
        var ivStr = "{E4B8673F-C55F-461F-96D3-FCD5C8D54FE5}".ToArray().Select(x => (byte)x).Take(8).ToArray();
        TripleDesCipher.SetIv(ivStr);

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

        using (var cryptoTransform = TripleDES.Create())
        using (var aesEncryptor = cryptoTransform.CreateEncryptor(_getKey(), _getIv()))
        {
            var plainBytes = Encoding.UTF8.GetBytes(plainText);
            var encrypted = aesEncryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);

            return Convert.ToBase64String(encrypted);
        }
    }


    internal static string Decrypt(string encryptedText)
    {
        ValidateKeyAndIv();

        using (var ticDes = TripleDES.Create())
        using (var aesDecryptor = ticDes.CreateDecryptor(_getKey(), _getIv()))
        {
            var tripleDesBytes = Convert.FromBase64String(encryptedText);
            var decryptedBytes = aesDecryptor.TransformFinalBlock(tripleDesBytes, 0, tripleDesBytes.Length);

            return Encoding.UTF8.GetString(decryptedBytes);
        }
    }

    private static void ValidateKeyAndIv()
    {
        if (_getKey == null || _getIv == null)
            throw new InvalidOperationException("Please call InitializeKeyAndIV.");
    }
}
