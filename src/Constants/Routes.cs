/*
 * Paths for health and probe endpoints.
 */
namespace CYVITIX.Service.Base.Constants;

public static class Routes
{
    /// <summary>
    /// Only HealthCheckUri lacks a leading slash, and it uses api/HealthCheck while PingUrl is
    /// lower-case api/healthcheck.
    /// </summary>
    public const string HealthCheckUri = "api/HealthCheck";

    public const string ReadinessUri = "/readiness";

    public const string LivenessUri = "/liveness";

    public const string StartupUrl = "/startup";

    public const string HealthInfoUri = "/healthinfo";

    public const string PingUrl = "/api/healthcheck/ping";
}
