/*
 * Answers a Divide request with the truncated integer quotient, so 7 and 2 give 3, or with a
 * validation error when the divisor is zero.
 */
using HiMediator.Results;

namespace HiMediator.Example;

public sealed class DivideHandler : IRequestHandler<Divide, ErrorOr<int>>
{
    public ValueTask<ErrorOr<int>> Handle(Divide request, CancellationToken cancellationToken) =>
        ValueTask.FromResult<ErrorOr<int>>(
            request.Divisor == 0
                ? Error.Validation("divisor_is_zero", "The divisor cannot be zero.")
                : request.Dividend / request.Divisor);
}
