/// <summary>
/// How encrypted bytes are written as text.
/// </summary>
internal enum EncodingFormat
{
    Hex,
    Base32
}
