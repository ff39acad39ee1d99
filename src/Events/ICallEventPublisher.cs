/*
 * Contract for publishing call-flow events, with a generic PublishAsync for any ICallEvent and one
 * typed method for each event class from the CallFlow namespace. Each method returns a Task and
 * accepts an optional cancellation token.
 */
using Microsoft.Extensions.Logging;

using CYVITIX.Service.Base.Events.CallFlow;

namespace CYVITIX.Service.Base.Events;

public interface ICallEventPublisher
{
    /// <summary>
    /// Accepts the interface, so an event type that has no method of its own below can still be
    /// published here.
    /// </summary>
    Task PublishAsync(
        ICallEvent callEvent,
        CancellationToken cancellationToken = default);

    Task PublishCallCreatedAsync(
        CallCreatedEvent callEvent,
        CancellationToken cancellationToken = default);

    Task PublishCallStatusChangedAsync(
        CallStatusChangedEvent callEvent,
        CancellationToken cancellationToken = default);

    Task PublishCallAnsweredAsync(
        CallAnsweredEvent callEvent,
        CancellationToken cancellationToken = default);

    Task PublishCallCompletedAsync(
        CallCompletedEvent callEvent,
        CancellationToken cancellationToken = default);

    Task PublishCallTransferredAsync(
        CallTransferredEvent callEvent,
        CancellationToken cancellationToken = default);

    Task PublishTranscriptReceivedAsync(
        TranscriptReceivedEvent callEvent,
        CancellationToken cancellationToken = default);

    Task PublishAIInsightGeneratedAsync(
        AIInsightGeneratedEvent callEvent,
        CancellationToken cancellationToken = default);
}
