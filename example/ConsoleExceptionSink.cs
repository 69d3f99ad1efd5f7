/*
 * Receives exceptions the mediator reports and prints only the exception's type name and the
 * operation type's name.
 */
namespace HiMediator.Example;

public sealed class ConsoleExceptionSink : IUnexpectedExceptionSink
{
    public ValueTask ReportAsync(Exception exception, Type operationType, CancellationToken cancellationToken)
    {
        Console.WriteLine($"unexpected {exception.GetType().Name} in {operationType.Name}");
        return ValueTask.CompletedTask;
    }
}
