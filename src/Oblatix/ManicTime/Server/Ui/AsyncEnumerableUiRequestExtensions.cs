/*
 * Writes an async stream of items as newline-delimited JSON, one compact JSON value per line,
 * flushing after each so readers see every item as soon as it is produced.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Ui;

namespace Oblatix.ManicTime.Server.Ui;

public static class AsyncEnumerableUiRequestExtensions
{
    public static async Task WriteToNdJsonStreamAsync<T>(this IAsyncEnumerable<T> items, Stream stream, CancellationToken cancellationToken = default)
    {
        await foreach (var item in items.WithCancellation(cancellationToken))
        {
            // Serialization gets CancellationToken.None, so an item that has started is always
            // written whole; cancellation takes effect only between items, during enumeration,
            // newline write or flush.
            await JsonSerializer.SerializeAsync(stream, item, typeof(T), UiRequestJsonOptions.DefaultNotIndented, CancellationToken.None);
            await stream.WriteAsync(NewLineBuffer, cancellationToken);
            await stream.FlushAsync(cancellationToken);
        }
    }

    /// <summary>
    /// One shared UTF-8 newline byte array, reused for every item.
    /// </summary>
    private static readonly byte[] NewLineBuffer = Encoding.UTF8.GetBytes("\n");
}
