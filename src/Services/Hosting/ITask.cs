/*
 * A unit of asynchronous work run through ExecuteAsync with an optional cancellation token.
 */
namespace CYVITIX.Service.Base.Services.Hosting;

public interface ITask
{
    Task ExecuteAsync(CancellationToken cancellationToken = default);
}
