/*
 * Contract for publishing bookmark-flow events, with one generic method that accepts any
 * IBookmarkEvent and one typed method for each event class from the BookmarkFlow namespace. Every
 * method returns a Task and takes an optional cancellation token that defaults to none.
 */
using Microsoft.Extensions.Logging;

using CYVITIX.Service.Base.Events.BookmarkFlow;

namespace CYVITIX.Service.Base.Events;

public interface IBookmarkEventPublisher
{
    /// <summary>
    /// Takes the interface type, so any event that implements IBookmarkEvent can be published
    /// without a dedicated method.
    /// </summary>
    Task PublishAsync(
        IBookmarkEvent bookmarkEvent,
        CancellationToken cancellationToken = default);

    Task PublishBookmarkEventCreatedAsync(
        BookmarkEventCreatedEvent evt,
        CancellationToken cancellationToken = default);

    Task PublishBookmarkActionCreatedAsync(
        BookmarkActionCreatedEvent evt,
        CancellationToken cancellationToken = default);

    Task PublishBookmarkActionStatusChangedAsync(
        BookmarkActionStatusChangedEvent evt,
        CancellationToken cancellationToken = default);

    Task PublishBookmarkActionCompletedAsync(
        BookmarkActionCompletedEvent evt,
        CancellationToken cancellationToken = default);

    Task PublishBookmarkActionFailedAsync(
        BookmarkActionFailedEvent evt,
        CancellationToken cancellationToken = default);

    Task PublishQuestionAnsweredAsync(
        QuestionAnsweredEvent evt,
        CancellationToken cancellationToken = default);

    Task PublishCRMRecordCreatedAsync(
        CRMRecordCreatedEvent evt,
        CancellationToken cancellationToken = default);
}
