/*
 * Tests Mediator end to end against a real service container, with the test class serving as the
 * exception sink and, when registered, as a notification publisher that runs handlers in reverse.
 * Each test builds a fresh mediator through Build, using small delegate-backed handlers and
 * behaviors that record their names in _calls. The assertions can then check both the order and
 * which steps ran. xUnit creates a new instance per test, so _calls and _reports start empty each
 * time.
 */
using HiMediator.Results;
using Microsoft.Extensions.DependencyInjection;

namespace HiMediator.Tests;

public sealed class MediatorTests : IUnexpectedExceptionSink, INotificationPublisher
{
    private static readonly Error FIRST = Error.Conflict("first", "First failed.");
    private static readonly Error SECOND = Error.Validation("second", "Second failed.");

    private readonly List<string> _calls = [];
    /// <summary>
    /// Collects each exception and operation type that the mediator reported to this sink.
    /// </summary>
    private readonly List<(Exception Exception, Type OperationType)> _reports = [];

    [Fact]
    public async Task Send_RunsBehaviorsInRegistrationOrder_ThenTheHandler()
    {
        // Each behavior records its name before calling next, so the recorded order is the
        // pipeline's order.
        var mediator = Build(services => services
            .AddSingleton(Handler<Ping, ErrorOr<string>>((ping, _) => Call("handler", ping.Text)))
            .AddSingleton(Behavior<Ping, ErrorOr<string>>(next => Call("first", next)()))
            .AddSingleton(Behavior<Ping, ErrorOr<string>>(next => Call("second", next)())));

        Assert.Equal("pong", (await mediator.Send(new Ping("pong"))).Value);
        // First registered is outermost, so the order is first, second, then handler.
        Assert.Equal(["first", "second", "handler"], _calls);
    }

    [Fact]
    public async Task Send_BehaviorThatReturnsEarly_SkipsTheHandler()
    {
        var mediator = Build(services => services
            .AddSingleton(Handler<Ping, ErrorOr<string>>((ping, _) => Call("handler", ping.Text)))
            .AddSingleton(Behavior<Ping, ErrorOr<string>>(_ => ValueTask.FromResult<ErrorOr<string>>(FIRST))));

        Assert.Equal(FIRST, (await mediator.Send(new Ping("pong"))).FirstError);
        Assert.Empty(_calls);
    }

    [Fact]
    public async Task Send_NextHandlerWithoutToken_PassesTheCallersToken()
    {
        using var source = new CancellationTokenSource();
        var mediator = Build(services => services
            .AddSingleton(Handler<Ping, ErrorOr<string>>((_, token) => token == source.Token ? "pong" : FIRST))
            .AddSingleton(Behavior<Ping, ErrorOr<string>>(next => next())));

        Assert.Equal("pong", (await mediator.Send(new Ping("pong"), source.Token)).Value);
    }

    [Fact]
    public async Task Send_WithNoHandler_ThrowsNamingTheRequest()
    {
        var exception = await Assert.ThrowsAsync<InvalidOperationException>(
            () => Build(_ => { }).Send(new Ping("pong")).AsTask());

        Assert.Contains(nameof(Ping), exception.Message);
    }

    [Fact]
    public async Task Send_HandlerException_IsReported_ThenBecomesAnErrorOrIsRethrown()
    {
        // Ping's response can hold errors, so its exception becomes an unexpected_exception error.
        // Plain's int response cannot, so its FormatException is rethrown. Both are reported
        // first.
        var mediator = Build(services => services
            .AddSingleton(Handler<Ping, ErrorOr<string>>((_, _) => throw new InvalidOperationException()))
            .AddSingleton(Handler<Plain, int>((_, _) => throw new FormatException())));

        var error = (await mediator.Send(new Ping("pong"))).FirstError;
        await Assert.ThrowsAsync<FormatException>(() => mediator.Send(new Plain()).AsTask());

        Assert.Equal(("unexpected_exception", ErrorType.Unexpected), (error.Code, error.Type));
        // The sink receives the request's runtime type as the operation type.
        Assert.Equal(
            [(typeof(InvalidOperationException), typeof(Ping)), (typeof(FormatException), typeof(Plain))],
            _reports.Select(report => (report.Exception.GetType(), report.OperationType)));
    }

    [Fact]
    public async Task Send_CancelledByTheCaller_IsNotReported()
    {
        using var source = new CancellationTokenSource();
        // The token is cancelled before sending, so the handler's cancellation matches the
        // caller's token and Guard lets it through unreported.
        source.Cancel();
        var mediator = Build(services => services.AddSingleton(Handler<Ping, ErrorOr<string>>(
            (_, token) => throw new OperationCanceledException(token))));

        await Assert.ThrowsAsync<OperationCanceledException>(
            () => mediator.Send(new Ping("pong"), source.Token).AsTask());
        Assert.Empty(_reports);
    }

    [Fact]
    public async Task Publish_CallsEveryHandler_AndSucceedsWithOrWithoutHandlers()
    {
        var mediator = Build(services => services
            .AddSingleton(NotificationHandler(() => Call("first", ErrorOr.Success)))
            .AddSingleton(NotificationHandler(() => Call("second", ErrorOr.Success))));

        Assert.Equal(Unit.Value, (await mediator.Publish(new Happened())).Value);
        Assert.Equal(["first", "second"], _calls);
        // Publishing with no handlers still succeeds, since there are no results and no errors.
        Assert.False((await Build(_ => { }).Publish(new Happened())).IsError);
    }

    [Fact]
    public async Task Publish_CombinesErrorsInRegistrationOrder_WhateverOrderThePublisherRuns()
    {
        // Registering this class as the publisher runs the handlers in reverse, so _calls is
        // reversed while the errors keep registration order.
        var mediator = Build(services => services
            .AddSingleton(NotificationHandler(() => Call("first", FIRST)))
            .AddSingleton(NotificationHandler(() => Call("success", ErrorOr.Success)))
            .AddSingleton(NotificationHandler(() => Call("second", SECOND)))
            .AddSingleton<INotificationPublisher>(this));

        Assert.Equal([FIRST, SECOND], (await mediator.Publish(new Happened())).Errors);
        Assert.Equal(["second", "success", "first"], _calls);
    }

    [Fact]
    public async Task Publish_ThrowingHandler_IsReported_AndTheOthersStillRun()
    {
        var mediator = Build(services => services
            .AddSingleton(NotificationHandler(() => throw new InvalidOperationException()))
            .AddSingleton(NotificationHandler(() => Call("second", ErrorOr.Success))));

        var result = await mediator.Publish(new Happened());

        Assert.Equal("unexpected_exception", Assert.Single(result.Errors).Code);
        Assert.Equal(["second"], _calls);
        // For Publish, the operation type is the notification's runtime type.
        Assert.Equal(typeof(Happened), Assert.Single(_reports).OperationType);
    }

    /// <summary>
    /// Records a step name and passes the result through, so a lambda can log and answer in one
    /// expression.
    /// </summary>
    private T Call<T>(string name, T result)
    {
        _calls.Add(name);
        return result;
    }

    /// <summary>
    /// Registers the test's services first, then this instance as sink, then Mediator. Mediator's
    /// optional publisher parameter is filled only when a test registers one.
    /// </summary>
    private Mediator Build(Action<IServiceCollection> register)
    {
        var services = new ServiceCollection();
        register(services);
        services.AddSingleton<IUnexpectedExceptionSink>(this);
        services.AddSingleton<Mediator>();

        return services.BuildServiceProvider().GetRequiredService<Mediator>();
    }

    private static IRequestHandler<TRequest, TResponse> Handler<TRequest, TResponse>(
        Func<TRequest, CancellationToken, TResponse> handle)
        where TRequest : IRequest<TResponse> => new DelegateHandler<TRequest, TResponse>(handle);

    private static IPipelineBehavior<TRequest, TResponse> Behavior<TRequest, TResponse>(
        Func<RequestHandlerDelegate<TResponse>, ValueTask<TResponse>> handle) =>
        new DelegateBehavior<TRequest, TResponse>(handle);

    private static INotificationHandler<Happened> NotificationHandler(Func<ErrorOr<Unit>> handle) =>
        new DelegateNotificationHandler(handle);

    private sealed record Ping(string Text) : IRequest<ErrorOr<string>>;

    private sealed record Plain : IRequest<int>;

    private sealed record Happened : INotification;

    private sealed class DelegateHandler<TRequest, TResponse> : IRequestHandler<TRequest, TResponse>
        where TRequest : IRequest<TResponse>
    {
        private readonly Func<TRequest, CancellationToken, TResponse> _handle;

        public DelegateHandler(Func<TRequest, CancellationToken, TResponse> handle)
        {
            _handle = handle;
        }

        /// <summary>
        /// The delegate runs synchronously, so its exception escapes from Handle itself rather than
        /// through the returned ValueTask.
        /// </summary>
        public ValueTask<TResponse> Handle(TRequest request, CancellationToken cancellationToken) =>
            ValueTask.FromResult(_handle(request, cancellationToken));
    }

    private sealed class DelegateBehavior<TRequest, TResponse> : IPipelineBehavior<TRequest, TResponse>
    {
        private readonly Func<RequestHandlerDelegate<TResponse>, ValueTask<TResponse>> _handle;

        public DelegateBehavior(Func<RequestHandlerDelegate<TResponse>, ValueTask<TResponse>> handle)
        {
            _handle = handle;
        }

        /// <summary>
        /// Ignores the request and the token and passes only next to the delegate.
        /// </summary>
        public ValueTask<TResponse> Handle(
            TRequest request,
            RequestHandlerDelegate<TResponse> nextHandler,
            CancellationToken cancellationToken) => _handle(nextHandler);
    }

    private sealed class DelegateNotificationHandler : INotificationHandler<Happened>
    {
        private readonly Func<ErrorOr<Unit>> _handle;

        public DelegateNotificationHandler(Func<ErrorOr<Unit>> handle)
        {
            _handle = handle;
        }

        public ValueTask<ErrorOr<Unit>> Handle(Happened notification, CancellationToken cancellationToken) =>
            ValueTask.FromResult(_handle());
    }

    public ValueTask ReportAsync(Exception exception, Type operationType, CancellationToken cancellationToken)
    {
        _reports.Add((exception, operationType));
        return ValueTask.CompletedTask;
    }

    // Runs the handlers in reverse, so the result's order cannot come from the run's order.
    public async ValueTask Publish(
        IReadOnlyList<Func<CancellationToken, ValueTask>> handlerCalls,
        CancellationToken cancellationToken)
    {
        // Reverse here is LINQ's Enumerable.Reverse over the read-only list, which returns a
        // reversed sequence and leaves the list unchanged.
        foreach (var handlerCall in handlerCalls.Reverse())
        {
            await handlerCall(cancellationToken);
        }
    }
}
