using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Xml;

// ReSharper disable InconsistentNaming

/// <summary>
/// Represents signed settings that can be stored as XML.
/// </summary>
internal class ReportSettings
{
    /// <summary>
    /// Fields are read and written directly by ReadElements, so values loaded from XML skip the
    /// Version range check and the signature reset done by the setters.
    /// </summary>
    private string name;
    private string note;
    private int version;
    private bool isEnabled;
    private EncodingFormat kind;
    private bool isLocked;
    private RSACryptoServiceProvider cryptoProvider;
    private byte[] certificate;
    private byte[] hash;

    /// <summary>
    /// Initializes a new instance with the lowest allowed version, locked and with a new key.
    /// </summary>
    public ReportSettings()
    {
        version = ConstantProvider.yyj(7);
        isLocked = true;
        cryptoProvider = CryptoUtilities.CreateRsaProvider();
    }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    public string Name
    {
        get => name;
        set => name = value;
    }

    /// <summary>
    /// Gets or sets the note. A changed note renews the key and clears the signatures.
    /// </summary>
    public string Note
    {
        get => note;
        set
        {
            // Returning early keeps the existing key and signatures when the same note is assigned
            // again.
            if (value == note)
            {
                return;
            }

            note = value;
            // A new note invalidates the signed content, so the key is renewed and both signatures
            // dropped; they are recomputed on the next read of Certificate or Hash.
            cryptoProvider = CryptoUtilities.CreateRsaProvider();
            certificate = null;
            hash = null;
        }
    }

    /// <summary>
    /// Gets or sets the version.
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException">
    /// Version value is illegal.
    /// </exception>
    public int Version
    {
        get => version;
        set
        {
            // The range is inclusive at both ends, and the lowest value is the same one the
            // constructor starts with.
            if (value < ConstantProvider.yyj(7) || value > ConstantProvider.yyj(8))
            {
                throw new ArgumentOutOfRangeException(StringTable.yyd(36848), StringTable.yyd(36860));
            }

            // Only a real change clears the signatures; setting the current version keeps them.
            if (value != version)
            {
                hash = null;
                certificate = null;
                version = value;
            }
        }
    }

    /// <summary>
    /// Gets or sets the kind.
    /// </summary>
    public EncodingFormat Kind
    {
        get => kind;
        set => kind = value;
    }

    /// <summary>
    /// Gets or sets if it is enabled.
    /// </summary>
    public bool IsEnabled
    {
        get => isEnabled;
        set => isEnabled = value;
    }

    /// <summary>
    /// Gets or sets if it is locked.
    /// </summary>
    public bool IsLocked
    {
        get => isLocked;
        set => isLocked = value;
    }

    /// <summary>
    /// Gets the value that depends on the lock state.
    /// </summary>
    public int LockValue => isLocked ? ConstantProvider.yyj(10) : ConstantProvider.yyj(9);

    /// <summary>
    /// Gets the asymmetric algorithm used for serialization/deserialization.
    /// </summary>
    internal RSACryptoServiceProvider CryptoProvider => cryptoProvider;

    /// <summary>
    /// Gets or sets the certificate.
    /// </summary>
    internal byte[] Certificate
    {
        get
        {
            if (certificate == null)
            {
                // Signatures are computed lazily: a null certificate is filled in by
                // FileLicenseProvider.ComputeSignatures on first read, so clearing it elsewhere
                // forces a fresh signature.
                FileLicenseProvider.ComputeSignatures(this);
            }

            return certificate;
        }

        set => certificate = value;
    }

    /// <summary>
    /// Gets or sets the hash.
    /// </summary>
    internal byte[] Hash
    {
        get
        {
            if (hash == null)
            {
                // Same lazy rule as Certificate; both signatures are cleared together, so one
                // compute call is expected to fill both.
                FileLicenseProvider.ComputeSignatures(this);
            }

            return hash;
        }

        set => hash = value;
    }

    /// <summary>
    /// Reads the settings from XML text.
    /// </summary>
    /// <param name="xml">The XML text.</param>
    public virtual void LoadFromXml(string xml)
    {
        // DTDs are prohibited and no resolver is set, so the text cannot pull in external entities
        // or definitions.
        XmlReader xmlReader = new XmlTextReader(xml, XmlNodeType.Document, null)
        {
            DtdProcessing = DtdProcessing.Prohibit,
            XmlResolver = null
        };

        ReadElements(xmlReader);
        // Close is skipped when ReadElements throws, since there is no try/finally.
        xmlReader.Close();
    }

    /// <summary>
    /// Writes the settings to XML text.
    /// </summary>
    /// <param name="includeNote">If <see langword="true"/> then the <see cref="Note"/> is written too.</param>
    /// <returns>The XML text.</returns>
    public virtual string ToXmlString(bool includeNote)
    {
        StringWriter w = new StringWriter();
        XmlTextWriter xmlWriter = new XmlTextWriter(w);
        WriteElements(xmlWriter, includeNote);
        xmlWriter.Close();
        // The StringWriter keeps its text after Close, so ToString still returns the full XML.
        w.Close();
        string result = w.ToString();
        return result;
    }

    /// <summary>
    /// Reads the XML elements.
    /// </summary>
    /// <param name="reader">The reader.</param>
    /// <exception cref="InvalidOperationException">An element is unknown.</exception>
    public virtual void ReadElements(XmlReader reader)
    {
        reader.ReadStartElement();

        // Elements may appear in any order; a repeated element overwrites the earlier value.
        while (reader.IsStartElement())
        {
            string elementName = reader.Name;

            if (elementName == StringTable.yyd(36645))
            {
                name = reader.ReadElementString();
            }
            else if (elementName == StringTable.yyd(36617))
            {
                note = reader.ReadElementString();
            }
            else if (elementName == StringTable.yyd(36657))
            {
                CryptoUtilities.ReadRsaParameters(cryptoProvider, reader, StringTable.yyd(36657));
            }
            else if (elementName == StringTable.yyd(36633))
            {
                certificate = CryptoUtilities.ReadNamedBase64Element(reader, StringTable.yyd(36633));
            }
            else if (elementName == StringTable.yyd(36713))
            {
                hash = CryptoUtilities.ReadNamedBase64Element(reader, StringTable.yyd(36713));
            }
            else if (elementName == StringTable.yyd(36669))
            {
                version = int.Parse(reader.ReadElementString(), CultureInfo.InvariantCulture);
            }
            else if (elementName == StringTable.yyd(36730))
            {
                // bool.Parse accepts only "True"/"False" in any case, with surrounding whitespace;
                // other text throws FormatException.
                isEnabled = bool.Parse(reader.ReadElementString());
            }
            else if (elementName == StringTable.yyd(36686))
            {
                // Enum.Parse is case-sensitive here and also accepts numeric text.
                kind = (EncodingFormat)Enum.Parse(typeof(EncodingFormat), reader.ReadElementString());
            }
            else if (elementName == StringTable.yyd(36699))
            {
                isLocked = bool.Parse(reader.ReadElementString());
            }
            else
            {
                // Any unrecognised element name stops the read, leaving fields already read in
                // their updated state.
                throw new InvalidOperationException(string.Format(StringTable.yyd(36521), reader.Name));
            }
        }

        reader.ReadEndElement();
    }

    /// <summary>
    /// Writes the XML elements.
    /// </summary>
    /// <param name="writer">The writer.</param>
    /// <param name="includeNote">If <see langword="true"/> then the <see cref="Note"/> is written too.</param>
    public virtual void WriteElements(XmlWriter writer, bool includeNote)
    {
        writer.WriteStartElement(StringTable.yyd(36582));
        writer.WriteElementString(StringTable.yyd(36545), Name);

        if (includeNote)
        {
            writer.WriteElementString(StringTable.yyd(36557), Note);
        }

        // includeNote is passed on, so the key parameters written may differ between the two
        // output forms.
        CryptoUtilities.WriteRsaParameters(CryptoProvider, writer, StringTable.yyd(36573), includeNote);

        // Reading Certificate and Hash here may trigger signature computation, so writing can
        // change this object's state.
        writer.WriteElementString(StringTable.yyd(36358), Convert.ToBase64String(Certificate));
        writer.WriteElementString(StringTable.yyd(36405), Convert.ToBase64String(Hash));
        writer.WriteElementString(StringTable.yyd(36393), Version.ToString(CultureInfo.InvariantCulture));

        // Enabled, a non-default Kind and an unlocked state are written only when they differ from
        // the defaults; a reader that starts from a new instance restores the omitted values.
        if (IsEnabled)
        {
            writer.WriteElementString(StringTable.yyd(36374), IsEnabled.ToString(CultureInfo.InvariantCulture));
        }

        if (Kind != default(EncodingFormat))
        {
            writer.WriteElementString(StringTable.yyd(36458), Kind.ToString());
        }

        if (!IsLocked)
        {
            writer.WriteElementString(StringTable.yyd(36471), IsLocked.ToString(CultureInfo.InvariantCulture));
        }

        writer.WriteEndElement();
    }
}
