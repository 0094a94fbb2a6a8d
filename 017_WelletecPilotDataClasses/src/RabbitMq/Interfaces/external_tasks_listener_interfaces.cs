using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.DataClasses.RabbitMq.Interfaces
{
    /// <summary>
    /// Sends one external task to the message queue.
    /// </summary>
    public interface IExternalTaskPublisher
    {
        Task PublishToQueueAsync(INExternalTask externalTask);
    }

    /// <summary>
    /// Owns the queue connection; disposing it releases the publishers and listeners it created.
    /// </summary>
    public interface IExternalTasksQueueManager : IDisposable
    {
        [Obsolete("Use GetPublisher instead")]
        Task<IExternalTaskPublisher> GetPublishQueueAsync(string queueName);

        [Obsolete("Use GetQueueListenerAsync instead")]
        Task<IExternalTaskListenerQueue> GetListenerQueueAsync(string queueName, ushort prefetchCount);

        /// <summary>
        /// Config based externaltask publisher (e.g. from profile.xm)
        /// </summary>
        /// <param name="routingKey">Explicitly define queue name</param>
        IExternalTaskPublisher GetPublisher(string? routingKey = null);

        /// <summary>
        /// prefetchCount caps how many unacknowledged messages a listener receives at once.
        /// </summary>
        Task<IExternalTaskListenerQueue> GetQueueListenerAsync(string queueName, ushort prefetchCount, string? databaseName = null);

        /// <summary>
        /// Cancels an external task by its identifier.
        /// </summary>
        Task CancelTaskAsync(Guid id);

        bool IsConnected { get; }
    }

    /// <summary>
    /// Listener results from messager queue.
    /// Delegates isn't used because task creation is async operation.
    /// Event's behavior is not specified in asynch context
    /// </summary>
    public interface IExternalTasksListener
    {
        /// <summary>
        /// Returning true acknowledges the message and false rejects it.
        /// </summary>
        Task<bool> ExternalTaskReceivedAsync(DExternalTask externalTask);
        /// <summary>
        /// Called when a cancel for the task with this identifier arrives.
        /// </summary>
        Task CancelReceivedAsync(Guid taskId);
    }

    /// <summary>
    /// Subscribe to external tasks queue
    /// </summary>
    public interface IExternalTaskListenerQueue : IDisposable
    {
        /// <summary>
        /// Result of message processing is return in listener.ExternalTaskReceivedAsync
        /// <para>
        /// bool result: true - ack, false - nack
        /// </para>
        /// </summary>
        /// <param name="listener">Callback when message was published</param>
        void Subscribe(IExternalTasksListener listener);

        /// <summary>
        /// Stops calls to a listener added by Subscribe.
        /// </summary>
        void Unsubscribe(IExternalTasksListener listener);
    }
}
