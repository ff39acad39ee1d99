/*
 * Shape shared by call events: call id, tenant, UTC time, type name.
 */
namespace CYVITIX.Service.Base.Events;
public interface ICallEvent
{
    Guid CallId { get; }

    string TenantCode { get; }

    DateTime OccurredAtUtc { get; }

    string EventType { get; }
}
