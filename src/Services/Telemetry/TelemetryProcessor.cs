/*
 * OpenTelemetry processor that tags every finished activity with "AssemblyName", the entry
 * assembly's name, read once at construction.
 */
using System.Diagnostics;
using System.Reflection;
using OpenTelemetry;

namespace CYVITIX.Service.Base.Services.Telemetry;

public class TelemetryProcessor : BaseProcessor<Activity>
{
    private readonly string _assemblyName;

    public TelemetryProcessor()
    {
        // Uses the fixed name when no entry assembly is available.
        _assemblyName = Assembly.GetEntryAssembly()?.GetName().Name ?? "CYVITIX.Service";
    }

    public override void OnEnd(Activity data)
    {
        data.SetTag("AssemblyName", _assemblyName);
    }
}
