using System;

namespace Oblatix.ManicTime.Shared.ConsoleWriting
{
    public class PlainConsoleWriterOutput : IConsoleWriterOutput
    {
        public void Write(ConsoleWriterEntryType entryType, string entry, ConsoleLineEnding lineEnding)
        {
            // Writes only the text to standard output, so the entry type never shows.
            if (lineEnding == ConsoleLineEnding.WithNewLine)
                Console.WriteLine(entry);
            else
                Console.Write(entry);
        }
    }
}
