/*
 * A second Divided handler that turns a zero divisor into a conflict error, which Publish combines
 * with the other handlers' errors.
 */
using HiMediator.Results;

namespace HiMediator.Example;

public sealed class ZeroDivisorHandler : INotificationHandler<Divided>
{
    public ValueTask<ErrorOr<Unit>> Handle(Divided notification, CancellationToken cancellationToken) =>
        ValueTask.FromResult<ErrorOr<Unit>>(
            notification.Divisor == 0
                ? Error.Conflict("zero_divisor_seen", "A division by zero was asked for.")
                : Unit.Value);
}
