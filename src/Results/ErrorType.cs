/*
 * Error categories; Failure is 0, so default(ErrorType) is Failure.
 */
namespace HiMediator.Results;

public enum ErrorType
{
    Failure = 0,
    Validation,
    NotFound,
    Conflict,
    Unauthorized,
    Forbidden,
    RateLimited,
    Unavailable,
    Unexpected
}
