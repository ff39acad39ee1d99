/*
 * Builds a usage record from an action, tenant, user and route, and passes it to the recorder only
 * when recording is enabled and all three required identifiers are present.
 */
using CYVITIX.Service.Base.Models;

namespace CYVITIX.Service.Base.Services.PlatformUsage;

public static class PlatformFailureUsage
{
    public static void Record(
        IPlatformUsageRecorder recorder,
        string actionKey,
        string tenantCode,
        string userId,
        string? resourceId,
        string? routeTemplate)
    {
        // A null or disabled recorder makes the call a no-op.
        if (recorder == null || !recorder.IsEnabled)
            return;

        // A blank action, tenant or user silently drops the record; resource and route may be
        // null.
        if (string.IsNullOrWhiteSpace(actionKey)
            || string.IsNullOrWhiteSpace(tenantCode)
            || string.IsNullOrWhiteSpace(userId))
            return;

        recorder.TryRecord(new PlatformUsageRecord
        {
            ActionKey = actionKey,
            RouteTemplate = routeTemplate,
            ResourceId = resourceId,
            StatusCode = 200,
            DurationMs = 0,
            UserId = userId,
            TenantCode = tenantCode,
        });
    }
}
