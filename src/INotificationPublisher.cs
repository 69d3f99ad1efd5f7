/*
 * Runs a prepared list of handler calls under one cancellation token.
 */
namespace HiMediator;

public interface INotificationPublisher
{
    ValueTask Publish(
        IReadOnlyList<Func<CancellationToken, ValueTask>> handlerCalls,
        CancellationToken cancellationToken);
}
