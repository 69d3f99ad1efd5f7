/*
 * Publishes a notification and returns ErrorOr<Unit>; if no token is passed, the default token is
 * used.
 */
using HiMediator.Results;

namespace HiMediator;

public interface IPublisher
{
    ValueTask<ErrorOr<Unit>> Publish<TNotification>(
        TNotification notification,
        CancellationToken cancellationToken = default)
        where TNotification : INotification;
}
