/// <summary>
/// A resolved license setting and the data of its validated key.
/// </summary>
internal record AccountContext(TagCombination License, LicenseInfo LicenseKeyData)
{
    /// <summary>The fixed context of the core value.</summary>
    public static readonly AccountContext rhd = new(TagCombination.Empty, new LicenseInfo(false, null, null, null));
}
