using System.Text;
using Autofac;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server.AppInsights;
using Oblatix.ManicTime.Server.Ui;
using Oblatix.ManicTime.Shared.ConsoleWriting;
using Server.Shell;

namespace Server.Tests;

public class OutputTests
{
    private record Item(int Id, string Name);

    private static async IAsyncEnumerable<Item> Items()
    {
        yield return new Item(1, "a");
        // Yields between items, so the writer has to carry on across an await.
        await Task.Yield();
        yield return new Item(2, "b");
    }

    /// <summary>
    /// Counts FlushAsync calls to show that each line is flushed as it is written.
    /// </summary>
    private class FlushCountingStream : MemoryStream
    {
        public int Flushes;
        public override Task FlushAsync(CancellationToken cancellationToken) { Flushes++; return base.FlushAsync(cancellationToken); }
    }

    [Fact]
    public async Task WriteToNdJsonStream_WritesOneCompactLinePerItem_AndFlushesEach()
    {
        var stream = new FlushCountingStream();

        await Items().WriteToNdJsonStreamAsync(stream);

        // Property names are camel-cased and each item is one compact line ending in \n.
        Assert.Equal("{\"id\":1,\"name\":\"a\"}\n{\"id\":2,\"name\":\"b\"}\n", Encoding.UTF8.GetString(stream.ToArray()));
        Assert.Equal(2, stream.Flushes);
    }

    [Fact]
    public void JsonConsoleOutput_JoinsNoNewLineEntries_DropsOtherTypes()
    {
        var writer = new StringWriter();
        var original = Console.Out;
        Console.SetOut(writer);
        try
        {
            var output = new JsonSerializedConsoleWriterOutput();
            // The NoNewLine Info text is held and joined to the next Info text. The Warning in
            // between is not written and does not break the join.
            output.Write(ConsoleWriterEntryType.Info, "Hello ", ConsoleLineEnding.NoNewLine);
            output.Write(ConsoleWriterEntryType.Warning, "dropped", ConsoleLineEnding.WithNewLine);
            output.Write(ConsoleWriterEntryType.Info, "world", ConsoleLineEnding.WithNewLine);
            output.Write(ConsoleWriterEntryType.Error, "failed", ConsoleLineEnding.WithNewLine);
        }
        finally
        {
            Console.SetOut(original);
        }

        var lines = writer.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(JObject.Parse).ToArray();
        Assert.Equal(2, lines.Length);
        Assert.Equal("Info", (string?)lines[0]["Type"]);
        Assert.Equal("Hello world", (string?)lines[0]["Message"]);
        Assert.Equal("Error", (string?)lines[1]["Type"]);
        Assert.Equal("failed", (string?)lines[1]["Message"]);
    }

    /// <summary>
    /// Stands as the next processor and keeps every item passed on to it.
    /// </summary>
    private class Recorder : ITelemetryProcessor
    {
        public readonly List<ITelemetry> Items = new();
        public void Process(ITelemetry item) => Items.Add(item);
    }

    [Fact]
    public void SamplingProcessor_KeepsExcludedSeverityAndCategory_PassesOthersUnchanged()
    {
        var next = new Recorder();
        // The category prefix matches regardless of case, as the lower-case
        // "oblatix.manictime.server.Foo" shows. Error is above the Warning threshold, so it is
        // excluded from sampling; Information is not.
        var processor = new ExtendedSamplingTelemetryProcessor(next, new[] { "Oblatix.ManicTime" }, SeverityLevel.Warning);

        var error = new TraceTelemetry("e", SeverityLevel.Error);
        var info = new TraceTelemetry("i", SeverityLevel.Information);
        var categorised = new DependencyTelemetry();
        categorised.Properties["CategoryName"] = "oblatix.manictime.server.Foo";
        var otherCategory = new RequestTelemetry();
        otherCategory.Properties["CategoryName"] = "Microsoft.AspNetCore";
        var items = new ITelemetry[] { error, info, categorised, otherCategory };

        // Every item starts at 10%. Excluded ones are raised to 100, so they are always kept; the
        // others stay at 10.
        foreach (var item in items)
        {
            ((ISupportSampling)item).SamplingPercentage = 10;
            processor.Process(item);
        }

        Assert.Equal(new double?[] { 100, 10, 100, 10 }, items.Select(i => ((ISupportSampling)i).SamplingPercentage));
        // The processor only sets percentages; it passes all four items on.
        Assert.Equal(4, next.Items.Count);
    }

    /// <summary>
    /// Keeps what would be sent, in place of the configured channel, so nothing leaves the process.
    /// </summary>
    private class RecordingChannel : ITelemetryChannel
    {
        public readonly List<ITelemetry> Items = new();
        public bool? DeveloperMode { get; set; }
        public string EndpointAddress { get; set; } = "";
        public void Send(ITelemetry item) => Items.Add(item);
        public void Flush() { }
        public void Dispose() { }
    }

    [Fact]
    public void ConfigureAppInsights_AsTheAppBuildsIt_SendsEveryItemOfBothExcludedTypes()
    {
        // Percentage=1 samples other telemetry down to about 1%. Dependency and Event are
        // excluded, so every one of them should be sent.
        using var c = new Composition("--AppInsightsSampling:Percentage=1", "--AppInsightsSampling:ExcludedTypes:0=Dependency", "--AppInsightsSampling:ExcludedTypes:1=Event");
        var services = new ServiceCollection().AddLogging();
        // Services are built by the app's own Startup. With no connection string,
        // ConfigureAppInsights acts on the bare TelemetryConfiguration registered there.
        new Startup(c.Get<IContainer>(), []).ConfigureServices(services);
        using var provider = services.BuildServiceProvider();
        new ApplicationBuilder(provider).ConfigureAppInsights();
        var configuration = provider.GetRequiredService<TelemetryConfiguration>();
        var channel = new RecordingChannel();
        // Set after ConfigureAppInsights, so whatever passes the sampling processors is sent here.
        configuration.TelemetryChannel = channel;
        var client = new TelemetryClient(configuration);

        for (var i = 0; i < 100; i++)
        {
            client.TrackDependency(new DependencyTelemetry());
            client.TrackEvent("event");
            client.TrackTrace("trace");
        }

        Assert.Equal(100, channel.Items.OfType<DependencyTelemetry>().Count());
        Assert.Equal(100, channel.Items.OfType<EventTelemetry>().Count());
        // At 1%, about one of 100 traces is kept; the range allows for chance.
        Assert.InRange(channel.Items.OfType<TraceTelemetry>().Count(), 0, 20);
    }
}
