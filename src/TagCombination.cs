using System;

/// <summary>
/// Represents a parsed license setting: its kind and, for combined values,
/// the two trimmed parts it consists of.
/// </summary>
/// <param name="Kind">The kind of the parsed value.</param>
/// <param name="First">The first part. Can be null.</param>
/// <param name="Second">The second part. Can be null.</param>
internal record TagCombination(CombinationKind Kind, string First, string Second)
{
    public static readonly TagCombination Empty = new TagCombination(CombinationKind.Core, null, null);

    /// <summary>
    /// Parts are trimmed on construction and null stays null, so a whitespace-only part becomes
    /// empty and Format then returns an empty string.
    /// </summary>
    public string First { get; } = First?.Trim();

    public string Second { get; } = Second?.Trim();

    public static TagCombination Create(string first, string second)
    {
        return new TagCombination(CombinationKind.Combined, first, second);
    }

    public string Format()
    {
        if (Kind == CombinationKind.Core)
            return StringTable.yyd(36032);

        if (Kind == CombinationKind.Combined && !string.IsNullOrEmpty(First) && !string.IsNullOrEmpty(Second))
            return First + StringTable.yyd(36038) + Second;

        return string.Empty;
    }

    public static TagCombination Parse(string value)
    {
        // Null, empty and whitespace-only values return null, not Empty, so callers can tell "no
        // setting" apart from the core value.
        if (string.IsNullOrWhiteSpace(value))
            return null;

        if (value == StringTable.yyd(36040))
            return new TagCombination(CombinationKind.Core, null, null);

        // Empty entries are kept, so a leading separator gives an empty first part. Parts beyond
        // the second are ignored.
        string[] parts = value.Split(StringTable.yyd(36046), StringSplitOptions.None);
        if (parts.Length < 2)
            return null;

        return new TagCombination(CombinationKind.Combined, parts[0], parts[1]);
    }
}
