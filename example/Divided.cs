/*
 * A notification holding a division's two operands, which Publish hands to each registered
 * handler.
 */
namespace HiMediator.Example;

public sealed record Divided(int Dividend, int Divisor) : INotification;
