/*
 * Unit tests for ErrorOr. A result holds either a value or a non-empty error list, and the default
 * value reads as an uninitialized_result error. Accessors on the wrong side throw. Then,
 * ThenAsync, Else and Match run only the branch that matches the result.
 */
using HiMediator.Results;

namespace HiMediator.Tests;

public sealed class ErrorOrTests
{
    private static readonly Error FAILURE = Error.Failure("failed", "It failed.");

    [Fact]
    public void ValueResult_AndErrorResult_ExposeTheirOwnSide()
    {
        ErrorOr<int> value = 5;
        ErrorOr<int> error = FAILURE;

        Assert.False(value.IsError);
        Assert.Equal(5, value.Value);
        Assert.Empty(value.Errors);
        Assert.True(value.TryGetValue(out var number) && number == 5);
        // FirstError on a value result throws rather than returning null.
        Assert.Throws<InvalidOperationException>(() => value.FirstError);

        Assert.True(error.IsError);
        Assert.Equal([FAILURE], error.Errors);
        Assert.Equal(FAILURE, error.FirstError);
        Assert.False(error.TryGetValue(out _));
        Assert.Throws<InvalidOperationException>(() => error.Value);
    }

    [Fact]
    public void Default_ReportsTheUninitializedError()
    {
        // A default value runs no constructor, yet it must still read as exactly one Unexpected
        // error.
        var result = default(ErrorOr<int>);

        Assert.True(result.IsError);
        Assert.Equal("uninitialized_result", Assert.Single(result.Errors).Code);
        Assert.Equal(ErrorType.Unexpected, result.FirstError.Type);
    }

    [Fact]
    public void ErrorList_MustBeNonEmptyWithoutNulls_AndIsCopied()
    {
        // Assert.Throws checks the exact type, so a null list also raises plain ArgumentException
        // here, not ArgumentNullException.
        Assert.Throws<ArgumentException>(() => (ErrorOr<int>)new List<Error>());
        Assert.Throws<ArgumentException>(() => ErrorOr<int>.FromErrors(null!));
        Assert.Throws<ArgumentException>(() => (ErrorOr<int>)new List<Error> { FAILURE, null! });

        var errors = new List<Error> { FAILURE };
        ErrorOr<int> result = errors;
        // Adding to the source list after construction must not change the result, which shows the
        // list was copied.
        errors.Add(FAILURE);

        Assert.Single(result.Errors);
    }

    [Fact]
    public async Task Then_AndElse_And_Match_TakeTheRightBranch()
    {
        ErrorOr<int> value = 2;
        ErrorOr<int> error = FAILURE;
        var called = false;
        ErrorOr<string> Next(int number)
        {
            called = true;
            return number.ToString();
        }

        Assert.Equal("2", value.Then(Next).Value);
        Assert.Equal("2", (await value.ThenAsync(number => ValueTask.FromResult(Next(number)))).Value);
        // Resetting the flag lets the next check prove that Next never runs on the error side.
        called = false;
        Assert.Equal([FAILURE], error.Then(Next).Errors);
        Assert.Equal([FAILURE], (await error.ThenAsync(number => ValueTask.FromResult(Next(number)))).Errors);
        Assert.False(called);

        // Else replaces only an error, so the value 2 stays 2 while the error result becomes 9.
        Assert.Equal(2, value.Else(_ => 9).Value);
        Assert.Equal(9, error.Else(_ => 9).Value);

        Assert.Equal("value", value.Match(_ => "value", _ => "error"));
        Assert.Equal("error", error.Match(_ => "value", _ => "error"));
        Assert.Equal("error", await error.MatchAsync(
            _ => ValueTask.FromResult("value"), _ => ValueTask.FromResult("error")));
    }

    [Fact]
    public void Success_HoldsUnit_AndAllUnitsAreEqual()
    {
        Assert.Equal(Unit.Value, ErrorOr.Success.Value);
        Assert.True(new Unit() == Unit.Value);
        // A fixed hash of 0 agrees with every Unit comparing equal to every other.
        Assert.Equal(0, new Unit().GetHashCode());
    }
}
