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
    /// <summary>
    /// This is the error that the mediator returns for an exception thrown by a handler or a
    /// behavior, where the response type is an IErrorOr.
    /// </summary>
    internal const string UNEXPECTED_EXCEPTION_CODE = "unexpected_exception";
    internal const string UNEXPECTED_EXCEPTION_DESCRIPTION = "An unexpected exception occurred.";
}
