/*
 * A pipeline step for any request type that prints the request, then calls the next step with no
 * token, so the mediator supplies the Send call's token.
 */
namespace HiMediator.Example;

public sealed class LoggingBehavior<TRequest, TResponse> : IPipelineBehavior<TRequest, TResponse>
{
    public ValueTask<TResponse> Handle(
        TRequest request,
        RequestHandlerDelegate<TResponse> nextHandler,
        CancellationToken cancellationToken)
    {
        Console.WriteLine($"sending {request}");
        return nextHandler();
    }
}
