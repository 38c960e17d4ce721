namespace Oblatix.ManicTime.Shared.ConsoleWriting
{
    /// <summary>
    /// Whether a line break follows the written text.
    /// </summary>
    public enum ConsoleLineEnding
    {
        WithNewLine,
        NoNewLine
    }
}
