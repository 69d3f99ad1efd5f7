/*
 * A marker interface tying a request to the response type that Send returns for it.
 */
namespace HiMediator;

public interface IRequest<TResponse>;
