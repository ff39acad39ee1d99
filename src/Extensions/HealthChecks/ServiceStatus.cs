/*
 * Mutable holder for the service's current lifecycle state, shared by reference.
 */
using System.Diagnostics.CodeAnalysis;

namespace CYVITIX.Service.Base.Extensions.HealthChecks;

[ExcludeFromCodeCoverage]
public class ServiceStatus
{
    public ServiceState State { get; set; }
}
