/*
 * Self-typed result contract; static abstract FromErrors lets generic code build TSelf error
 * results.
 */
namespace HiMediator.Results;

public interface IErrorOr<TSelf> where TSelf : IErrorOr<TSelf>
{
    bool IsError { get; }

    IReadOnlyList<Error> Errors { get; }

    static abstract TSelf FromErrors(IReadOnlyList<Error> errors);
}
