/*
 * Static helpers for licensing and key handling. They move byte data through text forms (grouped
 * hex, a base-32 style alphabet, Base64 inside XML elements) and move RSA keys to and from XML.
 * They also wrap a symmetric key and IV under RSA, encrypt and decrypt string tables as XML, and
 * sign and verify data with SHA-1. Two static flags set in the static constructor steer the shared
 * behaviour: one chooses whether `CreateRsaProvider` tries the default container first, and the
 * other decides whether `DeleteFileIfExists` rethrows or traces file errors. Most numeric and
 * string literals come from `ConstantProvider.yyj` and `StringTable.yyd`.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

internal static class CryptoUtilities
{
	/// <summary>
	/// Read by `DeleteFileIfExists`: false lets a file error propagate, true turns it into a trace
	/// message.
	/// </summary>
	private static bool rethrowFileErrors;

	/// <summary>
	/// Read by `CreateRsaProvider`: true skips the attempt to build an RSA provider with default
	/// CSP settings.
	/// </summary>
	private static bool skipDefaultRsaProvider;

	private const string Base32Characters = "23456789ABCDEFGHJKLMNPQRSTUVWXYZ";

	public static bool RethrowFileErrors
	{
		get
		{
			return rethrowFileErrors;
		}
		set
		{
			rethrowFileErrors = value;
		}
	}

	public static bool SkipDefaultRsaProvider
	{
		get
		{
			return skipDefaultRsaProvider;
		}
		set
		{
			skipDefaultRsaProvider = value;
		}
	}

	/// <summary>
	/// Sets both flags once, before any member of the class is used, from provider constants.
	/// Callers may then overwrite them through the properties.
	/// </summary>
	static CryptoUtilities()
	{
		rethrowFileErrors = ConstantProvider.yyj(2) != 0;
		skipDefaultRsaProvider = ConstantProvider.yyj(0) != 0;
	}

	/// <summary>
	/// A null string takes the constant `yyj(0)` as its hash instead of being hashed. The hash is
	/// reduced modulo `yyj(25)` and made non-negative, so every result is a short digit string
	/// inside a fixed range of buckets.
	/// </summary>
	public static string ComputeHashBucket(string value)
	{
		int num = ((value == null) ? 1 : 0);
		int hash = ((num != 0) ? ConstantProvider.yyj(0) : CryptoUtilities.ComputeStringHash(value));
		hash = Math.Abs(hash % ConstantProvider.yyj(25));
		return hash.ToString(CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Returns null for null input. Otherwise it keeps, in order, each visited character that does
	/// not occur in `charsToRemove`. The loop step comes from `yyj(2)`.
	/// </summary>
	public static string StripCharacters(string str, string charsToRemove)
	{
		if ((str == null ? 0 : 1) == 0)
		{
			return null;
		}
		StringBuilder stringBuilder = new StringBuilder();
		string text = str;
		for (int i = ConstantProvider.yyj(0); i < text.Length; i += ConstantProvider.yyj(2))
		{
			char c = text[i];
			if (charsToRemove.IndexOf(c, ConstantProvider.yyj(0)) < ConstantProvider.yyj(0))
			{
				stringBuilder.Append(c);
			}
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Removes the characters of a table string from the element text before decoding, so that any
	/// of them inside the text does not reach `FromBase64String`. Leaves the reader past the
	/// element.
	/// </summary>
	public static byte[] ReadBase64Element(XmlReader reader)
	{
		string value = reader.ReadElementString();
		return System.Convert.FromBase64String(CryptoUtilities.StripCharacters(value, StringTable.yyd(34598)));
	}

	/// <summary>
	/// Same as `ReadBase64Element`, but `ReadElementString` first checks that the current element
	/// has the given name.
	/// </summary>
	public static byte[] ReadNamedBase64Element(XmlReader reader, string name)
	{
		string value = reader.ReadElementString(name);
		return System.Convert.FromBase64String(CryptoUtilities.StripCharacters(value, StringTable.yyd(34603)));
	}

	public static void WriteBase64Element(XmlWriter writer, string name, byte[] data)
	{
		writer.WriteElementString(name, System.Convert.ToBase64String(data));
	}

	/// <summary>
	/// The modulus and exponent are always written. The CRT private values and D are written only
	/// when the private part was exported, so a public-only export cannot leak them.
	/// `ReadRsaParameters` reads this layout back in any child order.
	/// </summary>
	public static void WriteRsaParameters(RSACryptoServiceProvider provider, XmlWriter writer, string containerName, bool includePrivateParameters)
	{
		RSAParameters rSAParameters = provider.ExportParameters(includePrivateParameters);
		writer.WriteStartElement(containerName);
		CryptoUtilities.WriteBase64Element(writer, StringTable.yyd(34608), rSAParameters.Modulus);
		CryptoUtilities.WriteBase64Element(writer, StringTable.yyd(34616), rSAParameters.Exponent);
		if (includePrivateParameters)
		{
			CryptoUtilities.WriteBase64Element(writer, StringTable.yyd(34561), rSAParameters.P);
			CryptoUtilities.WriteBase64Element(writer, StringTable.yyd(34578), rSAParameters.Q);
			CryptoUtilities.WriteBase64Element(writer, StringTable.yyd(34563), rSAParameters.DP);
			CryptoUtilities.WriteBase64Element(writer, StringTable.yyd(34575), rSAParameters.DQ);
			CryptoUtilities.WriteBase64Element(writer, StringTable.yyd(34566), rSAParameters.InverseQ);
			CryptoUtilities.WriteBase64Element(writer, StringTable.yyd(34580), rSAParameters.D);
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Children may come in any order. Each recognised one fills its field, and missing ones stay
	/// null, so a public-only block imports as a public key. Any unrecognised child element throws
	/// `InvalidOperationException`, with its name formatted into the message. Import happens only
	/// after the closing tag has been consumed.
	/// </summary>
	public static void ReadRsaParameters(RSACryptoServiceProvider provider, XmlReader reader, string expectedContainerName)
	{
		RSAParameters Parameters = default(RSAParameters);
		reader.ReadStartElement(expectedContainerName);
		while ((!reader.IsStartElement() ? 0 : 1) != 0)
		{
			string name = reader.Name;
			if (name != null)
			{
				int length = name.Length;
				// Names are grouped by length first. For this length only the leading character is
				// tested. The other groups also compare the full name against a table string.
				if (length == ConstantProvider.yyj(2))
				{
					char c = name[ConstantProvider.yyj(0)];
					if (c == ConstantProvider.yyj(15))
					{
						Parameters.D = CryptoUtilities.ReadBase64Element(reader);
						continue;
					}
					if (c == ConstantProvider.yyj(13))
					{
						Parameters.P = CryptoUtilities.ReadBase64Element(reader);
						continue;
					}
					if (c == ConstantProvider.yyj(28))
					{
						Parameters.Q = CryptoUtilities.ReadBase64Element(reader);
						continue;
					}
				}
				else if (length == ConstantProvider.yyj(18))
				{
					char c = name[ConstantProvider.yyj(2)];
					if (c == ConstantProvider.yyj(13) && name == StringTable.yyd(34672))
					{
						Parameters.DP = CryptoUtilities.ReadBase64Element(reader);
						continue;
					}
					if (c == ConstantProvider.yyj(28) && name == StringTable.yyd(34675))
					{
						Parameters.DQ = CryptoUtilities.ReadBase64Element(reader);
						continue;
					}
				}
				else if (length == ConstantProvider.yyj(7))
				{
					if (name == StringTable.yyd(34582))
					{
						Parameters.Modulus = CryptoUtilities.ReadBase64Element(reader);
						continue;
					}
				}
				else if (length == ConstantProvider.yyj(16))
				{
					char c = name[ConstantProvider.yyj(0)];
					if (c == ConstantProvider.yyj(27) && name == StringTable.yyd(34663))
					{
						Parameters.InverseQ = CryptoUtilities.ReadBase64Element(reader);
						continue;
					}
					if (c == ConstantProvider.yyj(26) && name == StringTable.yyd(34590))
					{
						Parameters.Exponent = CryptoUtilities.ReadBase64Element(reader);
						continue;
					}
				}
			}
			string text = StringTable.yyd(34678);
			throw new System.InvalidOperationException(string.Format(text, reader.Name));
		}
		reader.ReadEndElement();
		provider.ImportParameters(Parameters);
	}

	/// <summary>
	/// Formats each byte with a table format string. A separator is inserted before every index
	/// that is a non-zero multiple of `yyj(18)`, so there is never a leading separator. An empty
	/// array gives an empty string.
	/// </summary>
	public static string ToGroupedHexString(byte[] buf)
	{
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = ConstantProvider.yyj(0); i < buf.Length; i += ConstantProvider.yyj(2))
		{
			if (i > ConstantProvider.yyj(0))
			{
				if ((i % ConstantProvider.yyj(18) == 0 ? 0 : 1) == 0)
				{
					stringBuilder.Append(StringTable.yyd(34642));
				}
			}
			stringBuilder.Append(buf[i].ToString(StringTable.yyd(34644), CultureInfo.InvariantCulture));
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// First strips separator characters. Null input, or a remaining length that is not a multiple
	/// of the chunk size `yyj(18)`, throws `FormatException`. Each chunk is then parsed as hex into
	/// one output byte.
	/// </summary>
	public static byte[] FromGroupedHexString(string str)
	{
		string text = CryptoUtilities.StripCharacters(str, StringTable.yyd(34647));
		if (text == null || text.Length % ConstantProvider.yyj(18) != 0)
		{
			throw new System.FormatException(StringTable.yyd(34653));
		}
		// `Identity` returns its argument unchanged, so this is simply the chunk count.
		byte[] array = new byte[CryptoUtilities.Identity(text.Length / ConstantProvider.yyj(18))];
		int num = ConstantProvider.yyj(0);
		int num2 = ConstantProvider.yyj(0);
		while (num < text.Length)
		{
			string text2 = text.Substring(num, ConstantProvider.yyj(18));
			array[num2] = byte.Parse(text2, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
			num += ConstantProvider.yyj(18);
			num2 += ConstantProvider.yyj(2);
		}
		return array;
	}

	/// <summary>
	/// Packs the bytes into fixed-width digits that may span two adjacent bytes. `bitPosition`
	/// tracks where the next digit starts inside the current byte. Each digit indexes a table
	/// alphabet string. A separator character is appended whenever the next length reaches a
	/// multiple of `yyj(30)`, and a trailing separator is removed at the end. An empty array gives
	/// an empty string.
	/// </summary>
	public static string ToBase32String(byte[] buf)
	{
		StringBuilder stringBuilder = new StringBuilder();
		int bitPosition = ConstantProvider.yyj(30);
		int index = ConstantProvider.yyj(0);
		while (index < buf.Length)
		{
			byte digit;
			// In this case the digit straddles a byte boundary. The high bits of the current byte
			// are combined with low bits shifted in from the next byte, unless the current byte is
			// the last one.
			if (bitPosition > ConstantProvider.yyj(16))
			{
				digit = (byte)(buf[index++] >> (bitPosition - ConstantProvider.yyj(30) & ConstantProvider.yyj(31)));
				if (index != buf.Length)
				{
					digit = (byte)((byte)(buf[index] << (ConstantProvider.yyj(32) - bitPosition & ConstantProvider.yyj(31))) >> ConstantProvider.yyj(20) | digit);
				}
				bitPosition -= ConstantProvider.yyj(20);
			}
			else if (bitPosition == ConstantProvider.yyj(16))
			{
				digit = (byte)(buf[index++] >> ConstantProvider.yyj(20));
				bitPosition -= ConstantProvider.yyj(20);
			}
			else
			{
				// The digit lies wholly inside the current byte, so the index stays put for the
				// next digit.
				digit = (byte)((byte)(buf[index] << (ConstantProvider.yyj(16) - bitPosition & ConstantProvider.yyj(31))) >> ConstantProvider.yyj(20));
				bitPosition += ConstantProvider.yyj(30);
			}
			stringBuilder.Append(StringTable.yyd(34488)[digit]);
			int nextLength = stringBuilder.Length + ConstantProvider.yyj(2);
			if (nextLength > ConstantProvider.yyj(0) && nextLength % ConstantProvider.yyj(30) == 0)
			{
				stringBuilder.Append((char)ConstantProvider.yyj(33));
			}
		}
		if (stringBuilder.Length > ConstantProvider.yyj(0) && stringBuilder[stringBuilder.Length - ConstantProvider.yyj(2)] == ConstantProvider.yyj(33))
		{
			stringBuilder.Remove(stringBuilder.Length - ConstantProvider.yyj(2), ConstantProvider.yyj(2));
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Strips separators and upper-cases the text, so lower-case input decodes the same. The output
	/// length is characters times digit width divided by byte width, and the integer division drops
	/// any partial trailing bits.
	/// </summary>
	public static byte[] FromBase32String(string str)
	{
		str = CryptoUtilities.StripCharacters(str, StringTable.yyd(34457));
		str = str.ToUpper();
		int length = str.Length * ConstantProvider.yyj(30) / ConstantProvider.yyj(16);
		byte[] array = new byte[length];
		// For very short input, the first two characters are packed straight into a single byte.
		if (str.Length < ConstantProvider.yyj(20))
		{
			array[ConstantProvider.yyj(0)] = (byte)(StringTable.yyd(34463).IndexOf(str[ConstantProvider.yyj(0)]) | StringTable.yyd(34463).IndexOf(str[ConstantProvider.yyj(2)]) << ConstantProvider.yyj(30));
			return array;
		}
		// `buffer` holds not-yet-emitted bits and `bitCount` says how many are valid. Each pass
		// emits the low byte, shifts it out, then refills with further characters until at least a
		// byte's worth is present or the input runs out.
		int buffer = StringTable.yyd(34463).IndexOf(str[ConstantProvider.yyj(0)]) | StringTable.yyd(34463).IndexOf(str[ConstantProvider.yyj(2)]) << ConstantProvider.yyj(30);
		int bitCount = ConstantProvider.yyj(23);
		int charIndex = ConstantProvider.yyj(18);
		for (int i = ConstantProvider.yyj(0); i < array.Length; i += ConstantProvider.yyj(2))
		{
			array[i] = (byte)buffer;
			buffer >>= ConstantProvider.yyj(16);
			bitCount -= ConstantProvider.yyj(16);
			for (; bitCount < ConstantProvider.yyj(16) && charIndex < str.Length; bitCount += ConstantProvider.yyj(30))
			{
				buffer |= StringTable.yyd(34463).IndexOf(str[charIndex++]) << (bitCount & ConstantProvider.yyj(31));
			}
		}
		return array;
	}

	/// <summary>
	/// Only the enum value equal to `yyj(2)` selects base-32. Any other value falls back to grouped
	/// hex, so encoding and decoding must be given the same format.
	/// </summary>
	public static string EncodeBytes(byte[] value, EncodingFormat encoding)
	{
		if ((int)encoding == ConstantProvider.yyj(2))
		{
			return CryptoUtilities.ToBase32String(value);
		}
		return CryptoUtilities.ToGroupedHexString(value);
	}

	public static byte[] DecodeBytes(string str, EncodingFormat encoding)
	{
		if ((int)encoding == ConstantProvider.yyj(2))
		{
			return CryptoUtilities.FromBase32String(str);
		}
		return CryptoUtilities.FromGroupedHexString(str);
	}

	/// <summary>
	/// Unless skipped, a provider with default CSP settings and key size `yyj(34)` is tried first,
	/// and any exception is swallowed. If that leaves null, non-Windows platforms throw
	/// `InvalidOperationException`. On Windows a provider in the machine key store is created
	/// instead.
	/// </summary>
	public static RSACryptoServiceProvider CreateRsaProvider()
	{
		RSACryptoServiceProvider rSACryptoServiceProvider = null;
		if ((!CryptoUtilities.SkipDefaultRsaProvider ? 0 : 1) == 0)
		{
			try
			{
				rSACryptoServiceProvider = new RSACryptoServiceProvider(ConstantProvider.yyj(34));
			}
			catch
			{
			}
		}
		if ((rSACryptoServiceProvider == null ? 0 : 1) == 0)
		{
			if ((!RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? 0 : 1) == 0)
			{
				throw new InvalidOperationException(StringTable.yyd(34496));
			}
			CspParameters cspParameters = new CspParameters();
			cspParameters.Flags = CspProviderFlags.UseMachineKeyStore;
			rSACryptoServiceProvider = new RSACryptoServiceProvider(ConstantProvider.yyj(34), cspParameters);
		}
		return rSACryptoServiceProvider;
	}

	/// <summary>
	/// Signs a SHA-1 digest of the data rather than the data itself. `VerifySignatureSha1` hashes
	/// the same way and passes the same null algorithm name, so the two stay compatible.
	/// </summary>
	public static byte[] SignDataSha1(RSACryptoServiceProvider provider, byte[] data)
	{
		SHA1 sHA = SHA1.Create();
		byte[] value = sHA.ComputeHash(data);
		return provider.SignHash(value, null);
	}

	public static bool VerifySignatureSha1(RSACryptoServiceProvider provider, byte[] data, byte[] signature)
	{
		SHA1 sHA = SHA1.Create();
		byte[] value = sHA.ComputeHash(data);
		return provider.VerifyHash(value, null, signature);
	}

	/// <summary>
	/// Both the key and the IV are RSA-encrypted with the padding flag `yyj(0) != 0`. Each is
	/// written as a length prefix (`BitConverter` bytes, host byte order) followed by its
	/// ciphertext, and the result is Base64 encoded. `ImportEncryptedKey` depends on this exact
	/// order.
	/// </summary>
	public static string ExportEncryptedKey(RSACryptoServiceProvider csp, SymmetricAlgorithm key)
	{
		MemoryStream memoryStream = new MemoryStream();
		byte[] keyBytes = csp.Encrypt(key.Key, ConstantProvider.yyj(0) != 0);
		byte[] ivBytes = csp.Encrypt(key.IV, ConstantProvider.yyj(0) != 0);
		int keyLength = keyBytes.Length;
		memoryStream.Write(BitConverter.GetBytes(keyLength), ConstantProvider.yyj(0), ConstantProvider.yyj(19));
		memoryStream.Write(keyBytes, ConstantProvider.yyj(0), keyBytes.Length);
		int ivLength = ivBytes.Length;
		memoryStream.Write(BitConverter.GetBytes(ivLength), ConstantProvider.yyj(0), ConstantProvider.yyj(19));
		memoryStream.Write(ivBytes, ConstantProvider.yyj(0), ivBytes.Length);
		memoryStream.Flush();
		return System.Convert.ToBase64String(memoryStream.ToArray());
	}

	/// <summary>
	/// Reverses `ExportEncryptedKey`: it reads the key length and key ciphertext, then the IV
	/// length and IV ciphertext, and decrypts both with the same padding flag. Key and IV are
	/// assigned only after both have been read.
	/// </summary>
	public static void ImportEncryptedKey(RSACryptoServiceProvider csp, SymmetricAlgorithm key, string value)
	{
		MemoryStream memoryStream = default(MemoryStream);
		byte[] array = default(byte[]);
		int num = default(int);
		byte[] array2 = default(byte[]);
		int num2 = default(int);
		byte[] array3 = default(byte[]);
		byte[] buffer = System.Convert.FromBase64String(value);
		memoryStream = new MemoryStream(buffer);
		array = new byte[ConstantProvider.yyj(19)];
		memoryStream.Read(array, ConstantProvider.yyj(0), ConstantProvider.yyj(19));
		num = BitConverter.ToInt32(array, ConstantProvider.yyj(0));
		array2 = new byte[num];
		memoryStream.Read(array2, ConstantProvider.yyj(0), num);
		memoryStream.Read(array, ConstantProvider.yyj(0), ConstantProvider.yyj(19));
		num2 = BitConverter.ToInt32(array, ConstantProvider.yyj(0));
		array3 = new byte[num2];
		memoryStream.Read(array3, ConstantProvider.yyj(0), array3.Length);
		key.Key = csp.Decrypt(array2, ConstantProvider.yyj(0) != 0);
		key.IV = csp.Decrypt(array3, ConstantProvider.yyj(0) != 0);
	}

	/// <summary>
	/// Writes a root element with one child per entry, named by the key's text and holding the
	/// value's text. A null `Value` throws on `ToString`. The writer and then the `CryptoStream`
	/// must be closed before `ToArray`, because closing the `CryptoStream` writes the final padded
	/// block.
	/// </summary>
	public static byte[] EncryptSettingsXml(SymmetricAlgorithm algo, Hashtable data)
	{
		MemoryStream memoryStream = new MemoryStream();
		CryptoStream cryptoStream = new CryptoStream((Stream)memoryStream, algo.CreateEncryptor(), CryptoStreamMode.Write);
		XmlTextWriter xmlTextWriter = new XmlTextWriter((Stream)cryptoStream, System.Text.Encoding.UTF8);
		xmlTextWriter.WriteStartElement(StringTable.yyd(34348));
		foreach (DictionaryEntry item in data)
		{
			xmlTextWriter.WriteElementString(item.Key.ToString(), item.Value.ToString());
		}
		xmlTextWriter.WriteEndElement();
		xmlTextWriter.Close();
		cryptoStream.Close();
		memoryStream.Flush();
		return memoryStream.ToArray();
	}

	/// <summary>
	/// Decrypts and parses the XML written by `EncryptSettingsXml`, with DTD processing prohibited.
	/// Each child element becomes one entry keyed by its element name, and a repeated name keeps
	/// the later value. Reader, crypto stream and memory stream are disposed innermost first.
	/// </summary>
	public static Hashtable DecryptSettingsXml(SymmetricAlgorithm algo, byte[] data)
	{
		Hashtable hashtable = new Hashtable();
		MemoryStream memoryStream = new MemoryStream(data);
		try
		{
			CryptoStream cryptoStream = new CryptoStream((Stream)memoryStream, algo.CreateDecryptor(), CryptoStreamMode.Read);
			try
			{
				XmlTextReader xmlTextReader = new XmlTextReader((Stream)cryptoStream, XmlNodeType.Element, null);
				try
				{
					xmlTextReader.DtdProcessing = DtdProcessing.Prohibit;
					xmlTextReader.ReadStartElement(StringTable.yyd(34355));
					while ((!xmlTextReader.IsStartElement() ? 0 : 1) != 0)
					{
						hashtable[xmlTextReader.Name] = xmlTextReader.ReadElementString();
					}
					xmlTextReader.ReadEndElement();
				}
				finally
				{
					int num;
					if (xmlTextReader != null)
					{
						num = 0;
					}
					else
					{
						num = 1;
					}
					if (num == 0)
					{
						((IDisposable)xmlTextReader).Dispose();
					}
				}
			}
			finally
			{
				int num2;
				if (cryptoStream != null)
				{
					num2 = 0;
				}
				else
				{
					num2 = 1;
				}
				if (num2 == 0)
				{
					((IDisposable)cryptoStream).Dispose();
				}
			}
		}
		finally
		{
			int num3;
			if (memoryStream != null)
			{
				num3 = 0;
			}
			else
			{
				num3 = 1;
			}
			if (num3 == 0)
			{
				((IDisposable)memoryStream).Dispose();
			}
		}
		return hashtable;
	}

	public static byte[] EncryptString(SymmetricAlgorithm algo, string toEncrypt)
	{
		byte[] bytes = System.Text.Encoding.UTF8.GetBytes(toEncrypt);
		return algo.CreateEncryptor().TransformFinalBlock(bytes, ConstantProvider.yyj(0), bytes.Length);
	}

	public static string DecryptString(SymmetricAlgorithm algo, byte[] data)
	{
		byte[] bytes = algo.CreateDecryptor().TransformFinalBlock(data, ConstantProvider.yyj(0), data.Length);
		return System.Text.Encoding.UTF8.GetString(bytes);
	}

	/// <summary>
	/// Looks for a manifest resource named after the assembly plus one table suffix, then a second
	/// suffix. It deserialises an object array and takes the `Hashtable` at index `yyj(2)`. It
	/// returns the value of the first key that, once trimmed, starts with the type's full name, or
	/// null. `Hashtable` order is unspecified, so if several keys match, which one wins is not
	/// fixed.
	/// </summary>
	[System.ObsoleteAttribute("BinaryFormatter is obsolete on .net 5")]
	internal static string FindResourceValueForType(Assembly assembly, Type type)
	{
		string name = assembly.GetName().Name;
		string value = name + StringTable.yyd(34362);
		Stream manifestResourceStream = assembly.GetManifestResourceStream(value);
		if (manifestResourceStream == null)
		{
			value = name + StringTable.yyd(34312);
			manifestResourceStream = assembly.GetManifestResourceStream(value);
		}
		string result = null;
		if (manifestResourceStream != null)
		{
			IFormatter formatter = new BinaryFormatter();
			object[] array = formatter.Deserialize(manifestResourceStream) as object[];
			if (array != null)
			{
				Hashtable hashtable = array[ConstantProvider.yyj(2)] as Hashtable;
				if (hashtable != null)
				{
					foreach (DictionaryEntry item in hashtable)
					{
						string text = item.Key as string;
						if (text != null)
						{
							text = text.Trim();
							if ((text.IndexOf(type.FullName) == 0 ? 0 : 1) == 0)
							{
								result = item.Value as string;
								break;
							}
						}
					}
				}
			}
			manifestResourceStream.Close();
		}
		return result;
	}

	/// <summary>
	/// A missing file is not an error. When `RethrowFileErrors` is false any exception propagates.
	/// When it is true the message and path are formatted into a note and traced instead.
	/// </summary>
	internal static void DeleteFileIfExists(string file)
	{
		try
		{
			int num;
			if (File.Exists(file))
			{
				num = 0;
			}
			else
			{
				num = 1;
			}
			if (num == 0)
			{
				File.Delete(file);
			}
		}
		catch (Exception ex)
		{
			if ((!CryptoUtilities.RethrowFileErrors ? 0 : 1) == 0)
			{
				throw;
			}
			string text = string.Format(LicenseMessages.ExpiryNote, ex.Message, file);
			CryptoUtilities.TraceMessage(LicenseMessages.ExtraMessage, text);
		}
	}

	/// <summary>
	/// Writes only when the process is not user-interactive, joining caption and message with a
	/// table separator.
	/// </summary>
	internal static void TraceMessage(string caption, string message)
	{
		if ((!Environment.UserInteractive ? 0 : 1) == 0)
		{
			Trace.WriteLine(caption + StringTable.yyd(34326) + message);
		}
	}

	/// <summary>
	/// At design time, with a context, a type and an `ITypeResolutionService`, the directory of the
	/// assembly path that service resolves is used. Otherwise it falls back to the directory of the
	/// type's assembly location, or to the application base directory when `type` is null.
	/// </summary>
	internal static string GetLicenseBaseDirectory(LicenseContext context, Type type)
	{
		string text = null;
		int num;
		if (context != null)
		{
			num = 0;
		}
		else
		{
			num = 1;
		}
		if (num == 0)
		{
			int num2;
			if (type != (Type)null)
			{
				num2 = 0;
			}
			else
			{
				num2 = 1;
			}
			if (num2 == 0)
			{
				ITypeResolutionService typeResolutionService = (ITypeResolutionService)context.GetService(typeof(ITypeResolutionService));
				int num3;
				if (typeResolutionService != null)
				{
					num3 = 0;
				}
				else
				{
					num3 = 1;
				}
				if (num3 == 0)
				{
					text = typeResolutionService.GetPathOfAssembly(type.Assembly.GetName());
					text = Path.GetDirectoryName(text);
				}
			}
		}
		if ((text == null ? 0 : 1) == 0)
		{
			int num4;
			if (type == (Type)null)
			{
				num4 = 0;
			}
			else
			{
				num4 = 1;
			}
			if (num4 == 0)
			{
				text = AppDomain.CurrentDomain.BaseDirectory;
			}
			else
			{
				text = Path.GetDirectoryName(type.Assembly.Location);
			}
		}
		return text;
	}

	internal static int Identity(int value)
	{
		return value;
	}

	/// <summary>
	/// The same reference, including both null, counts as equal. One null, a length mismatch or the
	/// first differing byte gives false.
	/// </summary>
	internal static bool ArraysEqual(byte[] first, byte[] second)
	{
		if (first == second)
		{
			return ConstantProvider.yyj(2) != 0;
		}
		int num = ((first == null) ? 1 : 0);
		if (num != 0 || (second == null ? 0 : 1) == 0)
		{
			return ConstantProvider.yyj(0) != 0;
		}
		if (first.Length != second.Length)
		{
			return ConstantProvider.yyj(0) != 0;
		}
		for (int i = ConstantProvider.yyj(0); i < first.Length; i += ConstantProvider.yyj(2))
		{
			if (first[i] != second[i])
			{
				return ConstantProvider.yyj(0) != 0;
			}
		}
		return ConstantProvider.yyj(2) != 0;
	}

	/// <summary>
	/// A shift-add-xor hash seeded with `yyj(35)`, with int overflow wrapping silently. It is
	/// reduced modulo `yyj(10)` before the narrowing cast.
	/// </summary>
	internal static ushort ComputeShortHash(byte[] data)
	{
		int num = ConstantProvider.yyj(35);
		{
			foreach (byte b in data)
			{
				num = (num << ConstantProvider.yyj(30)) + num ^ b;
			}
		}
		num %= ConstantProvider.yyj(10);
		return (ushort)num;
	}

	/// <summary>
	/// Same mixing loop as `ComputeShortHash`, applied to characters and with no reduction.
	/// `ComputeHashBucket` does the reduction.
	/// </summary>
	private static int ComputeStringHash(string str)
	{
		int num = ConstantProvider.yyj(35);
		{
			foreach (char c in str)
			{
				num = (num << ConstantProvider.yyj(30)) + num ^ c;
			}
		}
		return num;
	}
}
