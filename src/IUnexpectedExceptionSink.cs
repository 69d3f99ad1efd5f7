/*
 * Reports an exception asynchronously, along with the operation type it came from.
 */
namespace HiMediator;

public interface IUnexpectedExceptionSink
{
    ValueTask ReportAsync(
        Exception exception,
        Type operationType,
        CancellationToken cancellationToken);
}
