using System;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.License.Infralution
{
  /// <summary>
  /// Exception thrown when a SHA1 Cryptographic Service
  /// cannot be created.
  /// </summary>
  public class SHA1EncryptionNotSupportedException : Exception
  {
    /// <summary>
    /// Create an exception with no parameters
    /// </summary>
    public SHA1EncryptionNotSupportedException()
    {
    }

    /// <summary>
    /// Create an exception with a message
    /// </summary>
    public SHA1EncryptionNotSupportedException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Create an exception with a message and inner exception
    /// </summary>
    public SHA1EncryptionNotSupportedException(string message, Exception inner)
        : base(message, inner)
    {
    }
  }
}
