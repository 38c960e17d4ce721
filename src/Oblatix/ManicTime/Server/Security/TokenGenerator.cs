using System.Buffers.Text;
using System.Security.Cryptography;

namespace Oblatix.ManicTime.Server.Security;

public class TokenGenerator
{
    /// <summary>A random, URL-safe token.</summary>
    public string Generate() => Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));
}
