/*
 * Unit tests for Error. The constructor checks the code, the description and the metadata, and it
 * copies the metadata. Equality and hashing rest on the code and the type alone. Combine joins
 * lists in order.
 */
using HiMediator.Results;

namespace HiMediator.Tests;

public sealed class ErrorTests
{
    /// <summary>
    /// The two long codes are 60 and 61 characters, so 60 passes and 61 fails. Blank, uppercase,
    /// hyphenated and non-ASCII codes all fail.
    /// </summary>
    [Theory]
    [InlineData("user_not_found", true)]
    [InlineData("a23456789012345678901234567890123456789012345678901234567890", true)]
    [InlineData("a234567890123456789012345678901234567890123456789012345678901", false)]
    [InlineData(" ", false)]
    [InlineData("UserNotFound", false)]
    [InlineData("user-not-found", false)]
    [InlineData("caf\u00e9", false)]
    public void Code_IsCheckedByTheConstructor(string code, bool passes)
    {
        var create = () => Error.Failure(code, "description");

        if (passes)
        {
            Assert.Equal(code, create().Code);
        }
        else
        {
            // ThrowsAny accepts any ArgumentException subtype, so the test does not fix which one
            // each bad code raises.
            Assert.ThrowsAny<ArgumentException>(create);
        }
    }

    [Fact]
    public void Description_AndMetadata_AreChecked_AndMetadataIsCopied()
    {
        Assert.ThrowsAny<ArgumentException>(() => Error.Failure("code", " "));

        // Nine metadata entries are rejected, so the limit is below nine.
        var tooMany = Enumerable.Range(0, 9).ToDictionary(index => $"key{index}", _ => "value");
        Assert.Throws<ArgumentException>(() => Error.Failure("code", "description", tooMany));
        Assert.ThrowsAny<ArgumentException>(() => Error.Failure(
            "code", "description", new Dictionary<string, string> { [" "] = "value" }));
        // A null metadata value raises exactly ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => Error.Failure(
            "code", "description", new Dictionary<string, string> { ["key"] = null! }));

        var metadata = new Dictionary<string, string> { ["key"] = "value" };
        var error = Error.Failure("code", "description", metadata);
        // Changing and extending the source dictionary afterwards must not reach the error, which
        // shows the metadata was copied.
        metadata["key"] = "changed";
        metadata["other"] = "value";

        Assert.Equal("value", error.Metadata!["key"]);
        Assert.Single(error.Metadata);
    }

    [Fact]
    public void Equality_AndHash_UseOnlyOrdinalCode_AndType()
    {
        var error = Error.NotFound("not_found", "first");
        var sameCodeAndType = new Error(
            "not_found", "second", ErrorType.NotFound, new Dictionary<string, string> { ["a"] = "b" });

        // These are equal despite a different description and different metadata, while changing
        // only the type or only the code breaks equality.
        Assert.Equal(error, sameCodeAndType);
        Assert.Equal(error.GetHashCode(), sameCodeAndType.GetHashCode());
        Assert.NotEqual(error, Error.Conflict("not_found", "first"));
        Assert.NotEqual(error, Error.NotFound("not_found2", "first"));
    }

    [Fact]
    public void Combine_KeepsOrderAndDuplicates()
    {
        var first = Error.Validation("first", "first");
        var second = Error.Conflict("second", "second");

        // Lists are concatenated in argument order with duplicates kept, no lists give an empty
        // result, and a null list throws.
        Assert.Equal([first, second, first], Error.Combine([first], [second, first]));
        Assert.Empty(Error.Combine());
        Assert.Throws<ArgumentNullException>(() => Error.Combine([first], null!));
    }
}
