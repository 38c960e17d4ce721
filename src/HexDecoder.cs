using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Hex string decoding helpers.
/// </summary>
internal static class HexDecoder
{
  /// <summary>
  /// Keys are upper-case only, so lookups must upper-case the character first; each digit maps to
  /// its position, e.g. 'B' gives 11.
  /// </summary>
  private static readonly Dictionary<char, byte> HexToByte = "0123456789ABCDEF".Select((c, i) => Tuple.Create(c, (byte)i)).ToDictionary(x => x.Item1, x => x.Item2);
  /// <summary>
  /// Convert a hex string into a byte array
  /// </summary>
  /// <param name="value">Hex string to convert</param>
  public static byte[] HexToBytes(string value)
  {
    if (value is null)
      return null;

    // An odd-length string loses its last character, e.g. "ABC" gives one byte, 0xAB.
    byte[] bytes = new byte[value.Length / 2];
    for (int i = 0; i < bytes.Length; i++)
    {
      bytes[i] = (byte)((HexCharToByte(value[2 * i]) << 4) | HexCharToByte(value[2 * i + 1]));
    }

    return bytes;
  }

  /// <summary>
  /// Convert a hex char into its corresponding byte value.
  /// </summary>
  static byte HexCharToByte(char c)
  {
    // Lower-case digits are accepted by upper-casing before the lookup.
    if (HexToByte.TryGetValue(char.ToUpper(c), out var value))
      return value;

    throw new ArgumentException($"Illegal hex character: {c}", nameof(c));
  }

}
