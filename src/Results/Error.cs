/*
 * Immutable error value with a validated code, a description, a category and optional string
 * metadata. The constructor checks the code (lowercase ASCII letters, digits and underscores,
 * bounded length), rejects a blank description and oversized metadata, then copies the metadata
 * into a read-only ordinal dictionary, so later changes to the caller's dictionary do not reach
 * the error. Static factories fix the category, and Combine flattens error groups into one list.
 * Equality and hashing use only Code (ordinal) and Type, so errors that differ only in description
 * or metadata compare equal.
 */
using System.Collections.ObjectModel;

namespace HiMediator.Results;

public sealed record Error
{
    public Error(
        string code,
        string description,
        ErrorType type,
        IReadOnlyDictionary<string, string>? metadata = null)
    {
        // The code is validated first, so an invalid code throws before the description is
        // checked.
        ValidateCode(code);
        ArgumentException.ThrowIfNullOrWhiteSpace(description);

        // Null metadata is allowed; with a limit of 8, a dictionary with 9 entries throws here
        // before any entry is inspected.
        if (metadata is not null && metadata.Count > ErrorConstants.MAXIMUM_METADATA_COUNT)
        {
            throw new ArgumentException(
                $"Error metadata cannot contain more than {ErrorConstants.MAXIMUM_METADATA_COUNT} entries.",
                nameof(metadata));
        }

        Code = code;
        Description = description;
        Type = type;
        // Stores a private copy; each key and value is checked while it is copied.
        Metadata = CopyMetadata(metadata);
    }

    public string Code { get; }

    public string Description { get; }

    public ErrorType Type { get; }

    public IReadOnlyDictionary<string, string>? Metadata { get; }

    public static Error Validation(
        string code,
        string description,
        IReadOnlyDictionary<string, string>? metadata = null) =>
        new(code, description, ErrorType.Validation, metadata);

    public static Error NotFound(
        string code,
        string description,
        IReadOnlyDictionary<string, string>? metadata = null) =>
        new(code, description, ErrorType.NotFound, metadata);

    public static Error Conflict(
        string code,
        string description,
        IReadOnlyDictionary<string, string>? metadata = null) =>
        new(code, description, ErrorType.Conflict, metadata);

    public static Error Unauthorized(
        string code,
        string description,
        IReadOnlyDictionary<string, string>? metadata = null) =>
        new(code, description, ErrorType.Unauthorized, metadata);

    public static Error Forbidden(
        string code,
        string description,
        IReadOnlyDictionary<string, string>? metadata = null) =>
        new(code, description, ErrorType.Forbidden, metadata);

    public static Error RateLimited(
        string code,
        string description,
        IReadOnlyDictionary<string, string>? metadata = null) =>
        new(code, description, ErrorType.RateLimited, metadata);

    public static Error Unavailable(
        string code,
        string description,
        IReadOnlyDictionary<string, string>? metadata = null) =>
        new(code, description, ErrorType.Unavailable, metadata);

    public static Error Failure(
        string code,
        string description,
        IReadOnlyDictionary<string, string>? metadata = null) =>
        new(code, description, ErrorType.Failure, metadata);

    public static Error Unexpected(
        string code,
        string description,
        IReadOnlyDictionary<string, string>? metadata = null) =>
        new(code, description, ErrorType.Unexpected, metadata);

    /// <summary>
    /// Concatenates the groups in argument order and keeps duplicates, so groups [a, b] and [c]
    /// give [a, b, c]; with no groups the result is an empty read-only list.
    /// </summary>
    public static IReadOnlyList<Error> Combine(params IReadOnlyList<Error>[] errorGroups)
    {
        ArgumentNullException.ThrowIfNull(errorGroups);

        var combinedErrors = new List<Error>();

        foreach (var errorGroup in errorGroups)
        {
            ArgumentNullException.ThrowIfNull(errorGroup);
            combinedErrors.AddRange(errorGroup);
        }

        return combinedErrors.AsReadOnly();
    }

    /// <summary>
    /// Description and Metadata are ignored: Validation("x", "first") equals Validation("x",
    /// "second"), but not NotFound("x", "first"), and codes "x" and "X" differ.
    /// </summary>
    public bool Equals(Error? other) =>
        other is not null
        && StringComparer.Ordinal.Equals(Code, other.Code)
        && Type == other.Type;

    /// <summary>
    /// Hashes the same two members that Equals compares, so equal errors always get equal hash
    /// codes.
    /// </summary>
    public override int GetHashCode() =>
        HashCode.Combine(StringComparer.Ordinal.GetHashCode(Code), Type);

    /// <summary>
    /// Checks run in order: blank, then length (at most 60), then each character; "not_found_1"
    /// passes, "NotFound" fails on 'N' and "a-b" fails on '-'.
    /// </summary>
    private static void ValidateCode(string code)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(code);

        if (code.Length > ErrorConstants.MAXIMUM_CODE_LENGTH)
        {
            throw new ArgumentException(
                $"Error code cannot exceed {ErrorConstants.MAXIMUM_CODE_LENGTH} characters.",
                nameof(code));
        }

        foreach (var character in code)
        {
            var isLowercaseLetter = character is >= 'a' and <= 'z';
            var isDigit = character is >= '0' and <= '9';
            var isUnderscore = character is '_';

            if (!isLowercaseLetter && !isDigit && !isUnderscore)
            {
                throw new ArgumentException(
                    "Error code must contain only lowercase ASCII letters, digits, and underscores.",
                    nameof(code));
            }
        }
    }

    /// <summary>
    /// Returns null for null input; otherwise each entry goes into a new dictionary, throwing on a
    /// blank key or a null value. The copy always uses case-sensitive ordinal lookup, whatever
    /// comparer the source dictionary had.
    /// </summary>
    private static ReadOnlyDictionary<string, string>? CopyMetadata(
        IReadOnlyDictionary<string, string>? metadata)
    {
        if (metadata is null)
        {
            return null;
        }

        var copy = new Dictionary<string, string>(metadata.Count, StringComparer.Ordinal);

        foreach (var item in metadata)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(item.Key);
            ArgumentNullException.ThrowIfNull(item.Value);

            copy.Add(item.Key, item.Value);
        }

        return new ReadOnlyDictionary<string, string>(copy);
    }
}
