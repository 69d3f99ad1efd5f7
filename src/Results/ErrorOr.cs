/*
 * Holds either a value or a non-empty, read-only list of errors. Results come from implicit
 * conversions from a value, a single Error or a List<Error>, or from FromErrors; error lists are
 * copied and null entries are rejected. A default-constructed struct has _isInitialized set to
 * false and reads as an error holding one Unexpected "uninitialized_result" error. Match, Then and
 * Else branch on IsError, and Then carries errors into the next result type unchanged. The static
 * ErrorOr class supplies a successful ErrorOr<Unit>.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace HiMediator.Results;

public readonly struct ErrorOr<T> : IErrorOr<ErrorOr<T>>
{
    /// <summary>
    /// Shared one-error list returned by Errors for default(ErrorOr&lt;T&gt;), so that case never
    /// yields an empty error list.
    /// </summary>
    private static readonly IReadOnlyList<Error> UNINITIALIZED_ERRORS = Array.AsReadOnly(
    [
        Error.Unexpected(
            ErrorConstants.UNINITIALIZED_RESULT_CODE,
            ErrorConstants.UNINITIALIZED_RESULT_DESCRIPTION)
    ]);

    private readonly T? _value;
    private readonly IReadOnlyList<Error>? _errors;
    /// <summary>
    /// False only for default instances, because both constructors set it to true.
    /// </summary>
    private readonly bool _isInitialized;

    /// <summary>
    /// Success constructor: _errors stays null, which is what IsError tests.
    /// </summary>
    private ErrorOr(T value)
    {
        _value = value;
        _errors = null;
        _isInitialized = true;
    }

    private ErrorOr(IReadOnlyList<Error> errors)
    {
        _value = default;
        _errors = CopyErrors(errors);
        _isInitialized = true;
    }

    /// <summary>
    /// An error when uninitialized or when an error list was stored; a success leaves _errors null.
    /// </summary>
    public bool IsError => !_isInitialized || _errors is not null;

    /// <summary>
    /// The empty fallback serves successful results; error results always hold at least one entry,
    /// so FirstError's index 0 always exists.
    /// </summary>
    public IReadOnlyList<Error> Errors => _isInitialized ? _errors ?? [] : UNINITIALIZED_ERRORS;

    public Error FirstError =>
        IsError
            ? Errors[0]
            : throw new InvalidOperationException("A successful result does not contain an error.");

    public T Value =>
        IsError
            ? throw new InvalidOperationException("An error result does not contain a value.")
            : _value!;

    public bool TryGetValue([MaybeNullWhen(false)] out T value)
    {
        if (IsError)
        {
            value = default;
            return false;
        }

        value = _value!;
        return true;
    }

    public TResult Match<TResult>(
        Func<T, TResult> onValue,
        Func<IReadOnlyList<Error>, TResult> onError)
    {
        ArgumentNullException.ThrowIfNull(onValue);
        ArgumentNullException.ThrowIfNull(onError);

        // Passes Errors rather than _errors, so a default instance hands the uninitialized error
        // to onError.
        return IsError ? onError(Errors) : onValue(_value!);
    }

    public ValueTask<TResult> MatchAsync<TResult>(
        Func<T, ValueTask<TResult>> onValue,
        Func<IReadOnlyList<Error>, ValueTask<TResult>> onError)
    {
        ArgumentNullException.ThrowIfNull(onValue);
        ArgumentNullException.ThrowIfNull(onError);

        return IsError ? onError(Errors) : onValue(_value!);
    }

    public ErrorOr<TNext> Then<TNext>(Func<T, ErrorOr<TNext>> next)
    {
        ArgumentNullException.ThrowIfNull(next);

        // next runs only on success; errors are copied into the new type by FromErrors.
        return IsError ? ErrorOr<TNext>.FromErrors(Errors) : next(_value!);
    }

    public ValueTask<ErrorOr<TNext>> ThenAsync<TNext>(
        Func<T, ValueTask<ErrorOr<TNext>>> next)
    {
        ArgumentNullException.ThrowIfNull(next);

        // On error this returns an already-completed ValueTask and never calls next.
        return IsError ? ValueTask.FromResult(ErrorOr<TNext>.FromErrors(Errors)) : next(_value!);
    }

    public ErrorOr<T> Else(Func<IReadOnlyList<Error>, ErrorOr<T>> fallback)
    {
        ArgumentNullException.ThrowIfNull(fallback);

        // On success this returns the same result and skips the fallback.
        return IsError ? fallback(Errors) : this;
    }

    public static ErrorOr<T> FromErrors(IReadOnlyList<Error> errors) => new(errors);

    public static implicit operator ErrorOr<T>(T value) => new(value);

    public static implicit operator ErrorOr<T>(Error error)
    {
        ArgumentNullException.ThrowIfNull(error);

        // Wraps the error in a one-element array, which CopyErrors then copies again.
        return new ErrorOr<T>(Array.AsReadOnly([error]));
    }

    /// <summary>
    /// An empty List&lt;Error&gt; throws ArgumentException from CopyErrors instead of producing a
    /// success.
    /// </summary>
    public static implicit operator ErrorOr<T>(List<Error> errors) => new(errors);

    /// <summary>
    /// Copies into a fresh array so that later changes to the caller's list do not alter the
    /// result; for [e1, null], the null at index 1 throws.
    /// </summary>
    private static ReadOnlyCollection<Error> CopyErrors(IReadOnlyList<Error> errors)
    {
        if (errors is null || errors.Count == 0)
        {
            throw new ArgumentException(
                "An error result requires at least one error.",
                nameof(errors));
        }

        var items = new Error[errors.Count];

        for (var index = 0; index < errors.Count; index++)
        {
            items[index] = errors[index]
                ?? throw new ArgumentException(
                    "An error list cannot contain null entries.",
                    nameof(errors));
        }

        return Array.AsReadOnly(items);
    }
}

public static class ErrorOr
{
    /// <summary>
    /// Creates a new success on each access by implicitly converting Unit.Value.
    /// </summary>
    public static ErrorOr<Unit> Success => Unit.Value;
}
