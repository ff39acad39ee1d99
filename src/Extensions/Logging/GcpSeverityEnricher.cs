using Serilog.Core;
using Serilog.Events;

namespace CYVITIX.Service.Base.Extensions.Logging;

/// <summary>
/// Automatically adds a "severity" field to log entries with the appropriate GCP log level.
/// This ensures that all logs in Cloud Logging are properly severity-ed rather than defaulting to INFO.
///
/// GCP uses these severity levels (from LogSeverity enum in Google.Logging.Type):
/// - DEFAULT: The log entry has no assigned severity level
/// - DEBUG: DEBUG or trace information
/// - INFO: Routine information, such as successful operations
/// - NOTICE: Normal but significant events
/// - WARNING: Warning events that might cause problems
/// - ERROR: Error events that don't require immediate attention
/// - CRITICAL: Critical events that cause more severe problems
/// - ALERT: A person needs to take action immediately
/// - EMERGENCY: System is unusable
/// </summary>
public class GcpSeverityEnricher : ILogEventEnricher
{
    /// <summary>
    /// AddPropertyIfAbsent keeps a "severity" already on the event, such as one pushed through
    /// LogContext, because FromLogContext runs earlier in the pipeline.
    /// </summary>
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        var severity = MapLogLevelToGcpSeverity(logEvent.Level);
        var severityProperty = propertyFactory.CreateProperty("severity", severity);
        logEvent.AddPropertyIfAbsent(severityProperty);
    }

    private static string MapLogLevelToGcpSeverity(LogEventLevel level)
    {
        // Verbose and Debug both become DEBUG and Fatal becomes CRITICAL. NOTICE, ALERT and
        // EMERGENCY are never produced here, and DEFAULT is reached only for values outside the
        // defined enum.
        return level switch
        {
            LogEventLevel.Verbose => "DEBUG",
            LogEventLevel.Debug => "DEBUG",
            LogEventLevel.Information => "INFO",
            LogEventLevel.Warning => "WARNING",
            LogEventLevel.Error => "ERROR",
            LogEventLevel.Fatal => "CRITICAL",
            _ => "DEFAULT"
        };
    }
}
