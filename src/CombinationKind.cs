/// <summary>
/// The kind of a parsed license setting: the core value or a combined name and key.
/// </summary>
internal enum CombinationKind
{
    Core,
    Combined
}
