/*
 * Handles one notification type and returns ErrorOr<Unit> to report success or errors.
 */
using HiMediator.Results;

namespace HiMediator;

public interface INotificationHandler<in TNotification>
    where TNotification : INotification
{
    ValueTask<ErrorOr<Unit>> Handle(
        TNotification notification,
        CancellationToken cancellationToken);
}
