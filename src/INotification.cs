/*
 * A marker interface for messages that the mediator publishes to all matching notification
 * handlers.
 */
namespace HiMediator;

public interface INotification;
