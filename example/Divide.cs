/*
 * A request carrying two integers, answered with an integer or with errors.
 */
using HiMediator.Results;

namespace HiMediator.Example;

public sealed record Divide(int Dividend, int Divisor) : IRequest<ErrorOr<int>>;
