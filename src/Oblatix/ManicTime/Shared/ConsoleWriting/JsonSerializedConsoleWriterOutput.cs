/*
 * Writes Info and Error console entries as one JSON object per line, with Type and Message
 * properties, and drops every other entry type. Fragments written with NoNewLine collect in a
 * shared buffer until an entry with WithNewLine flushes them all as one message. The lock keeps
 * concurrent writers from interleaving fragments in that buffer.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace Oblatix.ManicTime.Shared.ConsoleWriting
{
    public class JsonSerializedConsoleWriterOutput : IConsoleWriterOutput
    {
        private readonly object _syncRoot = new object();
        private readonly StringBuilder _continueOutputBuffer = new StringBuilder();

        public void Write(ConsoleWriterEntryType entryType, string entry, ConsoleLineEnding lineEnding)
        {
            lock (_syncRoot)
            {
                if (entryType != ConsoleWriterEntryType.Info
                    && entryType != ConsoleWriterEntryType.Error)
                {
                    return;
                }

                _continueOutputBuffer.Append(entry);

                switch (lineEnding)
                {
                    case ConsoleLineEnding.WithNewLine:

                        // Type comes from the entry that ends the line, so an Info fragment
                        // finished by an Error entry is reported as Error.
                        Console.WriteLine(JsonConvert.SerializeObject(new
                        {
                            Type = entryType.ToString(),
                            Message = _continueOutputBuffer.ToString()
                        }));

                        _continueOutputBuffer.Clear();
                        break;
                    case ConsoleLineEnding.NoNewLine:
                        // For example, "Saving" with NoNewLine and then " done" with WithNewLine
                        // print a single line whose Message is "Saving done".
                        return;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(lineEnding), lineEnding, null);
                }
            }
        }
    }
}
