/*
 * Dispatches a request to one handler through pipeline behaviors, and a notification to many
 * handlers, resolving them from the service provider on each call. Send uses reflection to close
 * SendToHandler over the request's runtime type. SendToHandler nests the behaviors around the
 * handler as delegates and runs the chain inside Guard. Publish wraps each handler call in Guard,
 * lets an INotificationPublisher decide how the calls run, then merges their errors. Guard reports
 * unexpected exceptions to an optional sink and turns them into an error result when the response
 * type can hold errors.
 */
using System.Reflection;
using HiMediator.Results;

namespace HiMediator;

public sealed class Mediator : ISender, IPublisher
{
    /// <summary>
    /// Looked up once. The null-forgiving operator depends on SendToHandler staying a private
    /// instance method, so renaming it or changing its modifiers makes this null.
    /// </summary>
    private static readonly MethodInfo SEND_METHOD = typeof(Mediator).GetMethod(
        nameof(SendToHandler),
        BindingFlags.Instance | BindingFlags.NonPublic)!;

    /// <summary>
    /// Like SEND_METHOD, this depends on FromErrors staying private and static.
    /// </summary>
    private static readonly MethodInfo FROM_ERRORS_METHOD = typeof(Mediator).GetMethod(
        nameof(FromErrors),
        BindingFlags.Static | BindingFlags.NonPublic)!;

    private readonly IServiceProvider _serviceProvider;
    private readonly INotificationPublisher _notificationPublisher;
    private readonly IUnexpectedExceptionSink? _unexpectedExceptionSink;

    public Mediator(
        IServiceProvider serviceProvider,
        INotificationPublisher? notificationPublisher = null,
        IUnexpectedExceptionSink? unexpectedExceptionSink = null)
    {
        ArgumentNullException.ThrowIfNull(serviceProvider);

        _serviceProvider = serviceProvider;
        // Without a publisher argument, the handlers run one at a time in list order.
        _notificationPublisher = notificationPublisher ?? new SequentialNotificationPublisher();
        // May be null, in which case Guard skips reporting but still converts or rethrows.
        _unexpectedExceptionSink = unexpectedExceptionSink;
    }

    public ValueTask<TResponse> Send<TResponse>(
        IRequest<TResponse> request,
        CancellationToken cancellationToken = default)
    {
        // DoNotWrapExceptions below lets exceptions such as the missing-handler
        // InvalidOperationException reach the caller as thrown, not wrapped in a
        // TargetInvocationException.
        ArgumentNullException.ThrowIfNull(request);

        // The handler is found by the request's runtime type, which only reflection can name here.
        return (ValueTask<TResponse>)SEND_METHOD
            .MakeGenericMethod(request.GetType(), typeof(TResponse))
            .Invoke(this, BindingFlags.DoNotWrapExceptions, null, [request, cancellationToken], null)!;
    }

    public async ValueTask<ErrorOr<Unit>> Publish<TNotification>(
        TNotification notification,
        CancellationToken cancellationToken = default)
        where TNotification : INotification
    {
        ArgumentNullException.ThrowIfNull(notification);

        var handlers = GetServices<INotificationHandler<TNotification>>();
        var results = new ErrorOr<Unit>[handlers.Count];
        var handlerCalls = new Func<CancellationToken, ValueTask>[handlers.Count];

        for (var index = 0; index < handlers.Count; index++)
        {
            var handler = handlers[index];
            // A for loop shares one index variable across iterations, so each closure copies it
            // here. Otherwise every call would see the final index, which is out of range.
            var position = index;
            // The handler gets the token the publisher passes, while Guard checks Publish's own
            // token to decide whether a cancellation is the caller's. The notification's runtime
            // type is what the sink receives.
            handlerCalls[position] = async token => results[position] = await Guard(
                () => handler.Handle(notification, token),
                notification.GetType(),
                cancellationToken);
        }

        // A call the publisher never runs leaves its slot at the default value, which reads as an
        // uninitialized_result error.
        await _notificationPublisher.Publish(handlerCalls, cancellationToken);

        // The results stay in registration order, whatever order the publisher ran them in.
        var errors = Error.Combine([.. results.Select(result => result.Errors)]);

        // A success contributes an empty error list. For example, results FIRST, success, SECOND
        // combine to FIRST and SECOND, and any single error makes the whole publish fail.
        return errors.Count == 0 ? ErrorOr.Success : ErrorOr<Unit>.FromErrors(errors);
    }

    private ValueTask<TResponse> SendToHandler<TRequest, TResponse>(
        TRequest request,
        CancellationToken cancellationToken)
        where TRequest : IRequest<TResponse>
    {
        // This runs before Guard, so a missing handler throws straight to the caller and is never
        // reported to the sink or turned into an error.
        var handler = _serviceProvider.GetService(typeof(IRequestHandler<TRequest, TResponse>))
            as IRequestHandler<TRequest, TResponse>
            ?? throw new InvalidOperationException(
                $"No request handler is registered for {typeof(TRequest)}.");
        var behaviors = GetServices<IPipelineBehavior<TRequest, TResponse>>();

        // A step called with no token gets the Send call's own token.
        CancellationToken Pass(CancellationToken token) => token == default ? cancellationToken : token;

        // The innermost step is the handler itself.
        RequestHandlerDelegate<TResponse> next = token => handler.Handle(request, Pass(token));

        // Wrapped from the last behavior outwards, so the first registered runs first.
        for (var index = behaviors.Count - 1; index >= 0; index--)
        {
            var behavior = behaviors[index];
            // The copy makes each closure keep the chain built so far. With behaviors A and B, the
            // loop gives B around the handler, then A around that.
            var inner = next;
            next = token => behavior.Handle(request, inner, Pass(token));
        }

        // Guard calls next inside its try, so a synchronous throw from any behavior or from the
        // handler is caught as well.
        return Guard(() => next(cancellationToken), typeof(TRequest), cancellationToken);
    }

    /// <summary>
    /// Reports an exception once to the sink, then returns it as an unexpected_exception error
    /// where TResponse is an IErrorOr, or rethrows it. A cancellation of the caller's token is
    /// neither reported nor caught.
    /// </summary>
    private async ValueTask<TResponse> Guard<TResponse>(
        Func<ValueTask<TResponse>> operation,
        Type operationType,
        CancellationToken cancellationToken)
    {
        try
        {
            return await operation();
        }
        catch (Exception exception)
            when (exception is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            // This is reached for every exception except an OperationCanceledException raised
            // while the caller's token is cancelled. A step cancelling its own token while the
            // caller's token is still live lands here.
            if (_unexpectedExceptionSink is not null)
            {
                await _unexpectedExceptionSink.ReportAsync(exception, operationType, cancellationToken);
            }

            // This requires IErrorOr over TResponse itself, the form that FromErrors is
            // constrained to. For example, ErrorOr of string qualifies, while int falls through to
            // the rethrow.
            var isErrorOr = typeof(TResponse).GetInterfaces().Any(type =>
                type.IsGenericType
                && type.GetGenericTypeDefinition() == typeof(IErrorOr<>)
                && type.GenericTypeArguments[0] == typeof(TResponse));

            if (!isErrorOr)
            {
                // The sink has already seen the exception, and throw with no operand keeps its
                // original stack trace.
                throw;
            }

            IReadOnlyList<Error> errors =
            [
                Error.Unexpected(
                    ErrorConstants.UNEXPECTED_EXCEPTION_CODE,
                    ErrorConstants.UNEXPECTED_EXCEPTION_DESCRIPTION)
            ];

            // TResponse is only known at runtime here, so reflection closes FromErrors over it to
            // reach the static interface member.
            return (TResponse)FROM_ERRORS_METHOD
                .MakeGenericMethod(typeof(TResponse))
                .Invoke(null, [errors])!;
        }
    }

    private static TSelf FromErrors<TSelf>(IReadOnlyList<Error> errors)
        where TSelf : IErrorOr<TSelf> => TSelf.FromErrors(errors);

    /// <summary>
    /// Copies the resolved sequence so it can be counted and indexed. A provider returning null for
    /// the sequence gives an empty list.
    /// </summary>
    private IReadOnlyList<T> GetServices<T>() =>
        _serviceProvider.GetService(typeof(IEnumerable<T>)) is IEnumerable<T> services ? [.. services] : [];
}
