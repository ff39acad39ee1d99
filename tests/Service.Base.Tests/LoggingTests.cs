/*
 * Configures Serilog through ConfigureLogging from in-memory settings that name a collecting sink
 * and the console. It then writes events through the static Log and checks which are kept and what
 * properties are added. The sink is a single static instance.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.Internal;
using Serilog;
using Serilog.Configuration;
using Serilog.Events;
using CYVITIX.Service.Base.Extensions.Logging;

namespace CYVITIX.Service.Base.Tests;

/// <summary>A sink that configuration can name ("Serilog:WriteTo": [{ "Name": "Collecting" }]).</summary>
public static class CollectingSinkConfiguration
{
    /// <summary>
    /// Static because the configuration reader calls the extension method by name and cannot be
    /// handed an instance from the test.
    /// </summary>
    internal static readonly CollectingSink Sink = new();

    /// <summary>
    /// Serilog's configuration reader finds this method by the name "Collecting" in the assemblies
    /// listed under Serilog:Using.
    /// </summary>
    public static LoggerConfiguration Collecting(this LoggerSinkConfiguration configuration) => configuration.Sink(Sink);
}

public class LoggingTests
{
    [Fact]
    public void ConfigureLogging_writes_gcp_severities_drops_probe_paths_and_destructures_ef_exceptions()
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Serilog:Using:0"] = typeof(CollectingSinkConfiguration).Assembly.GetName().Name,
            ["Serilog:WriteTo:0:Name"] = "Collecting",
            ["Serilog:WriteTo:1:Name"] = "Console"
        }).Build();
        // Sets the global Log.Logger, which the writes below go through.
        new ServiceCollection().ConfigureLogging(configuration, new HostingEnvironment { EnvironmentName = Environments.Production });
        var events = CollectingSinkConfiguration.Sink.Events;

        // Only "call" and "ef" may reach the sink. The /liveness probe path is dropped, and so are
        // the hosting diagnostics warning and the Mvc information event.
        Log.ForContext("RequestPath", "/liveness").Information("probe");
        Log.ForContext("RequestPath", "/api/calls").Warning("call");
        Log.ForContext("SourceContext", "Microsoft.AspNetCore.Hosting.Diagnostics").Warning("hosting");
        Log.ForContext("SourceContext", "Microsoft.AspNetCore.Mvc").Information("below override");
        Log.Error(new DbUpdateException("save failed"), "ef");
        // Flushes before the asserts so that every kept event has reached the sink.
        Log.CloseAndFlush();

        Assert.Equal(["call", "ef"], events.Select(e => e.MessageTemplate.Text));
        Assert.Equal("\"WARNING\"", events[0].Properties["severity"].ToString());
        Assert.Equal("\"ERROR\"", events[1].Properties["severity"].ToString());
        var details = Assert.IsType<DictionaryValue>(events[1].Properties["ExceptionDetail"]);
        // The EF exception is destructured into these keys in this order, with Entries last.
        Assert.Equal(["Type", "Message", "Source", "StackTrace", "HResult", "Entries"], details.Elements.Keys.Select(k => k.Value));
    }
}
