/*
 * Builds a service container with the division handler, an open generic logging behavior, two
 * notification handlers and a console sink, then resolves the mediator from it. It sends one
 * division with the given operands and one with a zero divisor, then publishes the operands. Each
 * result is printed either as its value or as its errors.
 */
using HiMediator;
using HiMediator.Example;
using HiMediator.Results;
using Microsoft.Extensions.DependencyInjection;

// The operands default to 10 and 2 when no arguments are given, and int.Parse throws on
// non-numeric input.
var dividend = args.Length > 0 ? int.Parse(args[0]) : 10;
var divisor = args.Length > 1 ? int.Parse(args[1]) : 2;

var mediator = new ServiceCollection()
    .AddSingleton<IRequestHandler<Divide, ErrorOr<int>>, DivideHandler>()
    .AddSingleton(typeof(IPipelineBehavior<,>), typeof(LoggingBehavior<,>))
    .AddSingleton<INotificationHandler<Divided>, AuditHandler>()
    .AddSingleton<INotificationHandler<Divided>, ZeroDivisorHandler>()
    .AddSingleton<IUnexpectedExceptionSink, ConsoleExceptionSink>()
    .AddSingleton<Mediator>()
    .BuildServiceProvider()
    .GetRequiredService<Mediator>();

Print(await mediator.Send(new Divide(dividend, divisor)));
Print(await mediator.Send(new Divide(dividend, 0)));
Print(await mediator.Publish(new Divided(dividend, divisor)));

// Match picks the value branch or the error branch, so the zero-divisor send prints its
// divisor_is_zero code with its error type.
static void Print<T>(ErrorOr<T> result) => Console.WriteLine(result.Match(
    value => $"value: {value}",
    errors => string.Join(", ", errors.Select(error => $"error: {error.Type} {error.Code}"))));
