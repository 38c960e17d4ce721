internal static class LicenseMessages
{
    public static string ReadFailureFormat;
    public static string ReadFailureTitle;
    public static string ExpiryNote;
    public static string ExtraMessage;
    public static string DefaultProductName;
    public static string WriteFailureFormat;
    public static string WriteFailureTitle;
    static LicenseMessages()
    {
        ReadFailureFormat = string.Empty;
        ReadFailureTitle = string.Empty;
        ExpiryNote = string.Empty;
        ExtraMessage = string.Empty;
        DefaultProductName = string.Empty;
        WriteFailureFormat = string.Empty;
        WriteFailureTitle = string.Empty;
    }
}
