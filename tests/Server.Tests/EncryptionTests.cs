using System.Reflection;
using System.Xml.Linq;

namespace Server.Tests;

public class EncryptionTests
{
    [Fact]
    public void TripleDesCipher_RoundTrips_AndRefusesBeforeInitializeKey()
    {
        // Clears the private static key getter, so the cipher starts uninitialised whatever ran
        // before. Tests run one at a time, so this touches no other test.
        typeof(TripleDesCipher).GetField("_getKey", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);
        Assert.Throws<InvalidOperationException>(() => TripleDesCipher.Encrypt("secret"));

        CipherKeyInitializer.InitializeKey();
        CipherKeyInitializer.InitializeIv();
        var encrypted = TripleDesCipher.Encrypt("secret");

        Assert.NotEqual("secret", encrypted);
        Assert.Equal("secret", TripleDesCipher.Decrypt(encrypted));
    }

    [Fact]
    public void XmlEncryptionHelper_RoundTrips()
    {
        CipherKeyInitializer.InitializeKey();
        CipherKeyInitializer.InitializeIv();
        var element = new XElement("key", new XAttribute("id", "1"), "value");

        // XElement has no value equality, so the element is compared by its text.
        Assert.Equal(element.ToString(), XmlEncryptionHelper.DecryptXml(XmlEncryptionHelper.EncryptXml(element))!.ToString());
    }

    [Fact]
    public void FileXmlRepository_StoresUnderKeysAndReadsBack_DeletesUnreadableFile_RefusesPathNames()
    {
        using var composition = new Composition();
        var repository = composition.Get<FileXmlRepository>();

        // This element is stored under another key than the one set next. Reading it back fails,
        // its file is deleted, and only key-1.dat remains.
        XmlEncryptionHelper.SetKey(new byte[32]);
        repository.StoreElement(new XElement("stale"), "old");
        CipherKeyInitializer.InitializeKey();
        repository.StoreElement(new XElement("key", "one"), "key-1");

        var elements = repository.GetAllElements();

        Assert.Equal("<key>one</key>", Assert.Single(elements).ToString());
        Assert.Equal(new[] { "key-1.dat" }, Directory.GetFiles(Path.Combine(composition.DataDir, "Keys")).Select(Path.GetFileName));
        // Names with a dot or a path separator are refused, and so is an empty name.
        foreach (var name in new[] { "a.b", "a/b", "a\\b", "" })
            Assert.Throws<InvalidOperationException>(() => repository.StoreElement(new XElement("key"), name));
    }
}
