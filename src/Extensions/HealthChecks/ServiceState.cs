/*
 * Service states with implicit values 0 to 3 in declaration order, so Initializing is the default.
 */
namespace CYVITIX.Service.Base.Extensions.HealthChecks;

public enum ServiceState
{
    Initializing,
    Started,
    Shutdown,
    Stopped
}
