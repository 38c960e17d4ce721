using Autofac;
using Oblatix.ManicTime.Server.Authentication.ManicTime;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.DataProtection.KeyManagement;
using Microsoft.AspNetCore.DataProtection.Repositories;
using Microsoft.AspNetCore.DataProtection.XmlEncryption;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared;

/// <summary>
/// Wires Data Protection key storage to the file repository below. The registration is skipped
/// entirely on Windows.
/// </summary>
internal static class DataProtectionKeyConfiguration
{
    public static void AddAutofacDataProtection(this IServiceCollection services, Autofac.IContainer container)
    {
        // On Windows no key options are set here, so Data Protection keeps its own default storage
        // for that platform.
        if (OperatingSystem.IsWindows())
        {
            return;
        }

        services
            .AddDataProtection()
            .AddKeyManagementOptions(options =>
            {
                // Key XML is stored unencrypted by Data Protection itself. The repository encrypts
                // each whole file with XmlEncryptionHelper instead.
                options.XmlEncryptor = new NullXmlEncryptor();
                // The repository is resolved from the Autofac container, so its settings and
                // logger come from that container's registrations.
                options.XmlRepository = container.Resolve<FileXmlRepository>();
            });
    }
}

/// <summary>
/// Provides a mechanism for storing data protection keys in files within a specified data directory.
/// </summary>
/// <remarks>This repository persists keys to the file system for durability and recovery purposes. Keys are read
/// from the files each time they are requested. This implementation is suitable for scenarios requiring
/// persistent storage of data protection keys across application restarts.</remarks>
/// <param name="loggerFactory">The logger factory.</param>
internal class FileXmlRepository(IGlobalAppSettingsSnapshot settings, ILoggerFactory loggerFactory) : IXmlRepository
{
    private readonly ILogger logger = loggerFactory.CreateLogger<ManicTimeAuthenticationModule>();

    /// <summary>
    /// Reads every key file on each call, with no caching. A missing directory yields an empty
    /// collection rather than an error.
    /// </summary>
    public IReadOnlyCollection<XElement> GetAllElements()
    {
        var dir = GetKeysDir();

        if (!dir.Exists) return Array.Empty<XElement>();

        // Only the top level of the Keys folder is scanned. Files that fail to decrypt come back
        // as null and are dropped here.
        return dir.EnumerateFileSystemInfos("*.dat", SearchOption.TopDirectoryOnly)
            .Select(ReadKeyFile)
            .Where(e => e is not null)
            .Cast<XElement>()
            .ToArray();
    }

    /// <summary>
    /// Writes one encrypted file per key, named after friendlyName.
    /// </summary>
    public void StoreElement(XElement element, string friendlyName)
    {
        if (element is null)
        {
            throw new ArgumentNullException(nameof(element));
        }

        // friendlyName becomes a file name, so it must be non-empty and free of '.', '\' and '/'.
        // This keeps it from leaving the Keys folder or adding its own extension.
        if (string.IsNullOrEmpty(friendlyName) || !friendlyName.All(e => e != '.' && e != '\\' && e != '/'))
        {
            throw new InvalidOperationException($"Invalid friendly name:{friendlyName}. Make sure friendly name doesn't contain unwanted characters that may be used in path construction.");
        }

        var dir = GetKeysDir();

        // Creating a directory that already exists does nothing, so this is safe to run on every
        // store.
        dir.Create();
        // Storing twice under the same friendlyName overwrites the earlier file.
        var name = Path.Combine(dir.FullName, friendlyName + ".dat");
        File.WriteAllBytes(name, XmlEncryptionHelper.EncryptXml(element));
        logger.LogInformation("Registering keys for " + friendlyName + ", last modified: " + name);
    }

    /// <summary>
    /// Returns null for any file that cannot be read or decrypted, and deletes that file so the key
    /// can be generated again.
    /// </summary>
    private XElement? ReadKeyFile(FileSystemInfo file)
    {
        try
        {
            return XmlEncryptionHelper.DecryptXml(File.ReadAllBytes(file.FullName));
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error reading key file '{FilePath}'. The file will be deleted and its key will be re-generated. " +
                "If the issue persists, check space on your storage and IIS app pool process account.", file.FullName);

            // If this delete itself throws, the exception is not caught here and escapes the whole
            // enumeration.
            File.Delete(file.FullName);
            return null;
        }
    }

    /// <summary>
    /// Builds &lt;DataDir&gt;/Keys afresh on each call, so a changed DataDir setting takes effect
    /// on the next access.
    /// </summary>
    private DirectoryInfo GetKeysDir() => new DirectoryInfo(Path.Combine(settings.DataDir(), @"Keys"));
}

/// <summary>
/// Provides methods for encrypting and decrypting <see cref="XElement"/> instances using AES encryption.
/// </summary>
/// <remarks>The encryption key and initialization vector (IV) must be set before use.</remarks>
internal static class XmlEncryptionHelper
{
    /// <summary>
    /// Both funcs must be set through SetKey and SetIv before any encrypt or decrypt call.
    /// Otherwise those calls throw.
    /// </summary>
    private static System.Func<byte[]>? KeyFunc;

    private static System.Func<byte[]>? IvFunc;

    /// <summary>
    /// The lambda captures the array reference, so later changes to the caller's array change the
    /// key in use.
    /// </summary>
    internal static void SetKey(byte[] key)
    {
        KeyFunc = () => key;
    }

    internal static void SetIv(byte[] iv)
    {
        IvFunc = () => iv;
    }

    /// <summary>
    /// Encrypts the specified <see cref="XElement"/> and returns the encrypted data as a byte array.
    /// </summary>
    /// <remarks>This method uses the current encryption settings to secure the XML content. Ensure that
    /// encryption has been properly initialized before calling this method. The returned byte array can be safely
    /// stored or transmitted as encrypted data.</remarks>
    /// <param name="element">The XML element to encrypt. The element's content will be serialized before encryption.</param>
    /// <returns>A byte array containing the encrypted XML content.</returns>
    public static byte[] EncryptXml(XElement element)
    {
        // This check runs before any crypto object is created, so missing setup fails fast.
        if (KeyFunc == null || IvFunc == null)
        {
            throw new InvalidOperationException("You must set encryption key and iv before using EncryptXElement.");
        }

        using Aes aes = Aes.Create();

        using ICryptoTransform encryptor = aes.CreateEncryptor(KeyFunc(), IvFunc());

        using MemoryStream memoryStream = new MemoryStream();

        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
        {
            element.Save(cryptoStream);
            // Writes the final padded block. Without it, ToArray would return a truncated
            // ciphertext.
            cryptoStream.FlushFinalBlock();
            return memoryStream.ToArray();
        }
    }

    /// <summary>
    /// Decrypts the specified byte array and returns the decrypted data as an <see cref="XElement"/>.
    /// </summary>
    /// <remarks>The returned <see cref="XElement"/> represents the XML content that was originally
    /// encrypted.</remarks>
    /// <param name="encryptedBytes">The byte array containing the encrypted data to decrypt.</param>
    /// <returns>An <see cref="XElement"/> representing the decrypted content.</returns>
    public static XElement? DecryptXml(byte[] encryptedBytes)
    {
        if (KeyFunc == null || IvFunc == null)
        {
            throw new InvalidOperationException("You must set encryption key and iv before using EncryptXElement.");
        }

        using var aes = Aes.Create();

        using var decryptor = aes.CreateDecryptor(KeyFunc(), IvFunc());

        using var memoryStream = new MemoryStream();

        using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Write))
        {
            // Decrypting with a wrong key or IV, or padding damaged data, makes FlushFinalBlock
            // throw. The caller treats that as an unreadable file.
            cryptoStream.Write(encryptedBytes);
            cryptoStream.FlushFinalBlock();
            // Rewinds the stream so XElement.Load reads the plaintext from its start.
            memoryStream.Position = 0;

            return XElement.Load(memoryStream);
        }
    }
}
