using Oblatix.ManicTime.Server.Licensing;

namespace Server.Tests;

public class LicenseTextTests
{
    [Fact]
    public void HexToBytes_AcceptsLowerCase_DropsOddLastCharacter_RefusesIllegalCharacter()
    {
        Assert.Equal(new byte[] { 0xAB, 0x0F }, HexDecoder.HexToBytes("ab0F"));
        // An odd last character is dropped: "ABC" gives one byte.
        Assert.Equal(new byte[] { 0xAB }, HexDecoder.HexToBytes("ABC"));
        Assert.Throws<ArgumentException>(() => HexDecoder.HexToBytes("AG"));
    }

    [Fact]
    public void GenerateHash_IsBase64OfMd5OfUtf8()
    {
        var expected = Convert.ToBase64String(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes("key-ä")));

        Assert.Equal(expected, LicenseKeyHashGenerator.GenerateHash("key-ä"));
        // MD5 gives 16 bytes; in Base64 that is 6 groups of 4 characters, 24 with padding.
        Assert.Equal(24, expected.Length);
    }
}
