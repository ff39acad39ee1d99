/*
 * Shape shared by bookmark events: own id, call id, tenant, UTC time, type name.
 */
namespace CYVITIX.Service.Base.Events;
public interface IBookmarkEvent
{
    Guid BookmarkEventId { get; }

    Guid CallId { get; }

    string TenantCode { get; }

    DateTime OccurredAtUtc { get; }

    string EventType { get; }
}
