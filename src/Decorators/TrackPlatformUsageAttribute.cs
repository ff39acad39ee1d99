/*
 * Attaches TrackPlatformUsageFilter to a controller or action, passing it the action key and an
 * optional route key for the resource id as constructor arguments.
 */
using Microsoft.AspNetCore.Mvc;
using CYVITIX.Service.Base.Filters;

namespace CYVITIX.Service.Base.Decorators;

/// <summary>
/// Action attribute that initializes service-local platform usage tracking.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
public sealed class TrackPlatformUsageAttribute : TypeFilterAttribute
{
    public TrackPlatformUsageAttribute(string actionKey)
        : base(typeof(TrackPlatformUsageFilter))
    {
        ActionKey = actionKey;
        Arguments = [actionKey, string.Empty];
    }

    public string ActionKey { get; }

    public string? ResourceIdRouteKey
    {
        get
        {
            string resourceKey = (string)Arguments[1];
            return resourceKey.Length > 0 ? resourceKey : null;
        }
        // Rebuilds Arguments so the filter always gets two strings; null is stored as empty, which
        // the getter turns back into null.
        set => Arguments = [ActionKey, value ?? string.Empty];
    }
}
