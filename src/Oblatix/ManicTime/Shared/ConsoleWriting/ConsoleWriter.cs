namespace Oblatix.ManicTime.Shared.ConsoleWriting
{
    public static class ConsoleWriter
    {
        /// <summary>Plain text by default; JSON when a start argument asks for it.</summary>
        public static IConsoleWriterOutput Output { get; set; } = new PlainConsoleWriterOutput();

        public static void Info(string message) => Output.Write(ConsoleWriterEntryType.Info, message, ConsoleLineEnding.WithNewLine);
    }
}
