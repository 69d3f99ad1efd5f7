namespace HiMediator;

public sealed class SequentialNotificationPublisher : INotificationPublisher
{
    /// <summary>
    /// Awaits each handler call in list order before the next one starts.
    /// </summary>
    public async ValueTask Publish(
        IReadOnlyList<Func<CancellationToken, ValueTask>> handlerCalls,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(handlerCalls);

        foreach (var handlerCall in handlerCalls)
        {
            await handlerCall(cancellationToken);
        }
    }
}
