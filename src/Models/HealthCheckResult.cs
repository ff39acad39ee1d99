using Microsoft.Extensions.Diagnostics.HealthChecks;
using ProtoBuf;

namespace CYVITIX.Service.Base.Models;

/// <summary>
/// A service's health status with free text such as its version.
/// </summary>
[ProtoContract]
public class HealthCheckResult
{
    [ProtoMember(1)]
    public HealthStatus Status { get; set; }

    [ProtoMember(2)]
    public string? Info { get; set; }
}
