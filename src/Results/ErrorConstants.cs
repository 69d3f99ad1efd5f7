namespace HiMediator.Results;

internal static class ErrorConstants
{
    /// <summary>
    /// Both limits are enforced by the Error constructor.
    /// </summary>
    internal const int MAXIMUM_CODE_LENGTH = 60;
    internal const int MAXIMUM_METADATA_COUNT = 8;
    /// <summary>
    /// This is the error reported by a default-constructed ErrorOr&lt;T&gt;.
    /// </summary>
    internal const string UNINITIALIZED_RESULT_CODE = "uninitialized_result";
    internal const string UNINITIALIZED_RESULT_DESCRIPTION = "The result was not initialized.";
}
