/*
 * Prints each Divided notification's dividend and divisor to the console as an audit line, then
 * reports success to the publisher.
 */
using HiMediator.Results;

namespace HiMediator.Example;

public sealed class AuditHandler : INotificationHandler<Divided>
{
    public ValueTask<ErrorOr<Unit>> Handle(Divided notification, CancellationToken cancellationToken)
    {
        Console.WriteLine($"audit: {notification.Dividend} was divided by {notification.Divisor}");
        return ValueTask.FromResult(ErrorOr.Success);
    }
}
