/*
 * Pipeline step contract: a behavior gets the request and a delegate that runs the next step.
 */
namespace HiMediator;

public delegate ValueTask<TResponse> RequestHandlerDelegate<TResponse>(
    CancellationToken cancellationToken = default);

public interface IPipelineBehavior<in TRequest, TResponse>
{
    ValueTask<TResponse> Handle(
        TRequest request,
        RequestHandlerDelegate<TResponse> nextHandler,
        CancellationToken cancellationToken);
}
