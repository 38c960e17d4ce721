using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging;

/// <summary>Provides support for licensing .NET components.</summary>
internal partial class FileLicenseProvider : LicenseProvider
{
    private readonly ILogger _logger;

    const string allowedFirstLetters = "23456789ABCDEFGHJKLMNPQRSTUVWXYZ";

    static byte[] _desKey;
    static byte[] _desIV;
    static ReportSettings _current;

    public FileLicenseProvider(ILoggerFactory loggerFactory)
    {
        _logger = loggerFactory.CreateLogger("LicenseUtilities");
    }

    public static void InitializeCurrent(string settingsXml)
    {
        var settings = new ReportSettings();
        settings.LoadFromXml(settingsXml);
        _current = settings;
    }

    public static ReportSettings CurrentLicense
    {
        get { return _current; }
        set { _current = value; }
    }

    public virtual string GenerateLicenseKey(ReportSettings settings, string licenseName, int count)
    {
        if (settings == null)
            throw new ArgumentNullException(nameof(settings));
        if (settings.Note == null)
            throw new InvalidOperationException("Settings note is not set.");
        if (licenseName == null)
            licenseName = "";

        var keyBytes = DeriveKeyBytes(settings.Note, settings.Version);
        var nameBytes = Encoding.UTF8.GetBytes(licenseName);
        return FormatLicenseKey(settings, keyBytes, nameBytes, count);
    }

    public virtual string ReadLicenseKey(string licenseKey)
    {
        string result = null;
        RetrieveLicense(licenseKey, LicenseUsageMode.Designtime, true, ref result);
        return result;
    }

    public virtual void SaveLicense(Type type, LicenseInfo2 license)
    {
        if (license == null)
            throw new ArgumentNullException(nameof(license));

        var fileName = getSourceString(LicenseManager.CurrentContext, type);
        ExportLicense(fileName, license.LicenseKey);
    }

    public virtual LicenseInfo2 ActivateLicense(Type type, string licenseKey)
    {
        var license = GetLicenseFromKey(licenseKey);
        if (license != null)
            SaveLicense(type, license);
        return license;
    }

    public virtual void SaveLicenseToFile(string fileName, LicenseInfo2 license)
    {
        if (license == null)
            throw new ArgumentNullException(nameof(license));

        var strDir = GetContextKey(LicenseManager.CurrentContext, null);
        var path = Path.Combine(strDir, fileName);
        ExportLicense(path, license.LicenseKey);
    }

    public virtual LicenseInfo2 ActivateLicenseFromFile(string fileName, string licenseKey)
    {
        var license = GetLicenseFromKey(licenseKey);
        if (license != null)
            SaveLicenseToFile(fileName, license);
        return license;
    }

    public virtual void DeleteLicense(Type type)
    {
        var fileName = getSourceString(LicenseManager.CurrentContext, type);
        CryptoUtilities.DeleteFileIfExists(fileName);
    }

    public virtual void DeleteLicenseFile(string fileName)
    {
        var strDir = GetContextKey(LicenseManager.CurrentContext, null);
        var path = Path.Combine(strDir, fileName);
        CryptoUtilities.DeleteFileIfExists(path);
    }

    public LicenseInfo2 GetLicenseFromKey(string licenseKey)
    {
        string result = null;
        return RetrieveLicense(licenseKey, LicenseManager.CurrentContext.UsageMode, false, ref result);
    }

    public LicenseInfo2 InitializeAndGetLicense(string settingsXml, string licenseKey)
    {
        InitializeCurrent(settingsXml);
        return GetLicenseFromKey(licenseKey);
    }

    public virtual LicenseInfo2 GetLicense(string fileName)
    {
        var strDir = GetContextKey(LicenseManager.CurrentContext, null);
        var path = Path.Combine(strDir, fileName);
        var licenseKey = ReadFirstLine(path);
        return GetLicenseFromKey(licenseKey);
    }

    public LicenseInfo2 InitializeAndLoadLicense(string settingsXml, string fileName)
    {
        InitializeCurrent(settingsXml);
        return GetLicense(fileName);
    }

    /// <summary>Tests whether an instance of the licensee can be created
    /// in the specified context. </summary>
    /// <param name="context">A <see cref="T:System.ComponentModel.LicenseContext" /> that specifies where you use
    /// the licensed object.</param>
    /// <param name="type">A <see cref="T:System.Type" /> that represents the component
    /// requesting the license. </param>
    /// <param name="instance">An <see cref="T:System.Object" /> that
    /// specifies the instance of the component.</param>
    /// <param name="allowExceptions">true if a
    /// <see cref="T:System.ComponentModel.LicenseException" /> should be thrown
    /// when the component cannot be granted a license; otherwise, false.
    /// </param>
    /// <exception cref="T:System.ComponentModel.LicenseException">A valid license cannot be granted
    /// and <paramref name="allowExceptions" /> is true.</exception>
    public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
    {
        LicenseInfo2 result = null;

        // try license file first
        if (context.UsageMode == LicenseUsageMode.Runtime)
        {
            try
            {
                var key = context.GetSavedLicenseKey(type, null);
                result = RetrieveLicense(key, context, type);
            }
            catch { }
        }

        // try the license file in the license directory
        if (result == null)
        {
            var src = getSourceString(context, type);
            var ftn = ReadFirstLine(src);
            result = RetrieveLicense(ftn, context, type);
        }

        // if still can't get a license, throw exception
        if (result == null && allowExceptions)
            throw new LicenseException(type, instance, "Failed to get a valid license.");

        return result;
    }

    /// <summary>Gets the license by checking the saved license key of the specified assembly</summary>
    /// <param name="context">LicenseContext for which to check</param>
    /// <param name="assembly">Assembly to get the license from</param>
    /// <param name="type">Type of the component</param>
    /// <returns>License or null if cannot be found</returns>
    [Obsolete("LicenseUtilities.GetSavedLicenseKey is obsolete on .net 5")]
    public virtual LicenseInfo2 GetLicense(LicenseContext context, Assembly assembly, Type type)
    {
        if (assembly == null)
            return null;

        var key = CryptoUtilities.FindResourceValueForType(assembly, type);
        return RetrieveLicense(key, context, type);
    }

    /// <summary>Encrypt the given data.</summary>
    /// <param name="encryptData">Data to be encrypted.</param>
    /// <param name="format">Format used to encode the encrypted bytes.</param>
    /// <returns>String specifying the encrypted data.</returns>
    protected internal virtual string EncryptToString(byte[] encryptData, EncodingFormat format)
    {
        using var provider = DES.Create();
        provider.Key = _desKey;
        provider.IV = _desIV;

        var bytesBuff = provider.CreateEncryptor().TransformFinalBlock(encryptData, 0, encryptData.Length);

        return CryptoUtilities.EncodeBytes(bytesBuff, format);
    }

    /// <summary>Decrypt the given string.</summary>
    /// <param name="decryptString">String to be decrypted.</param>
    /// <param name="format">Format the encrypted bytes are encoded in.</param>
    /// <returns>The plain data.</returns>
    protected internal virtual byte[] DecryptFromString(string decryptString, EncodingFormat format)
    {
        var bytesBuff = CryptoUtilities.DecodeBytes(decryptString, format);

        using var provider = DES.Create();
        provider.Key = _desKey;
        provider.IV = _desIV;

        return provider.CreateDecryptor().TransformFinalBlock(bytesBuff, 0, bytesBuff.Length);
    }

    private static byte[] PadDESKeyIfNecessary(byte[] value)
    {
        if (value.Length == 7)
        {
            var paddedBytes = new byte[8];
            Array.Copy(value, 0, paddedBytes, 0, value.Length);

            return paddedBytes;
        }

        return value;
    }

    internal static void ComputeSignatures(ReportSettings input)
    {
        var source = PadDESKeyIfNecessary(DeriveKeyBytes(input.Note, input.Version));
        input.Certificate = CryptoUtilities.SignDataSha1(input.CryptoProvider, source);

        var rawKey = new byte[8];
        Array.Copy(source, 0, rawKey, 0, 7);

        using var symmProvider = DES.Create();
        symmProvider.Key = _desKey;
        symmProvider.IV = rawKey;

        var encryptedKey = symmProvider.CreateEncryptor().TransformFinalBlock(source, 0, source.Length);

        var keyArray = new byte[input.Version];
        Array.Copy(encryptedKey, 0, keyArray, 0, input.Version);
        keyArray = PadDESKeyIfNecessary(keyArray);

        input.Hash = CryptoUtilities.SignDataSha1(input.CryptoProvider, keyArray);
    }

    protected virtual string ReadFirstLine(string key)
    {
        Stream fileStream = null;
        TextReader tr = null;

        string licKey = null;
        try
        {
            if (File.Exists(key))
            {
                fileStream = new FileStream(key, FileMode.Open, FileAccess.Read, FileShare.Read);
                tr = new StreamReader(fileStream);
                licKey = tr.ReadLine();
                tr.Close();
            }
        }
        catch (Exception ex)
        {
            if (!CryptoUtilities.RethrowFileErrors)
                throw;

            string msg = string.Format(LicenseMessages.ReadFailureFormat, ex.Message, key);
            LogError(LicenseMessages.ReadFailureTitle, msg);
        }

        return licKey;
    }

    protected virtual void ExportLicense(string fileName, string licenseText)
    {
        Stream fileStream = null;
        StreamWriter streamWriter = null;
        try
        {
            var fileLocation = Path.GetDirectoryName(fileName);
            if (!Directory.Exists(fileLocation))
                Directory.CreateDirectory(fileLocation);

            fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None);
            streamWriter = new StreamWriter(fileStream);
            streamWriter.WriteLine(licenseText);
            streamWriter.Close();
        }
        catch (Exception ex)
        {
            if (!CryptoUtilities.RethrowFileErrors)
                throw;

            var msg = string.Format(LicenseMessages.WriteFailureFormat, ex.Message, fileName);
            LogError(LicenseMessages.WriteFailureTitle, msg);
        }
    }

    protected virtual string GetContextKey(LicenseContext context, Type type)
    {
        return CryptoUtilities.GetLicenseBaseDirectory(context, type);
    }

    protected virtual string getSourceString(LicenseContext context, Type type)
    {
        var strDir = GetContextKey(context, type);

        return string.Format("{0}/{1}", strDir, type.FullName);
    }

    protected virtual void LogError(string message, string additionalMessage)
    {
        var productName = _current != null ? _current.Name : LicenseMessages.DefaultProductName;

        CryptoUtilities.TraceMessage(string.Format(message, productName), additionalMessage);
    }

}
