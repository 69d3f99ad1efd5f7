/*
 * Sends a request; the response type is inferred from IRequest<TResponse>.
 */
namespace HiMediator;

public interface ISender
{
    ValueTask<TResponse> Send<TResponse>(
        IRequest<TResponse> request,
        CancellationToken cancellationToken = default);
}
