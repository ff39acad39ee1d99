using ProtoBuf;

namespace CYVITIX.Service.Base.Models.Request;

/// <summary>
/// Argument of IHealthCheckService.HealthCheckAsync; it carries nothing.
/// </summary>
[ProtoContract]
public class HealthCheckRequest
{
}
