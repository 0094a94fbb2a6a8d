/*
 * Opens one RabbitMQ connection and channel and declares the durable task topic exchange and the
 * cancel fanout exchange. It hands out publishers and listener queues that all share that channel.
 * Listener queues are cached per queue name. Cancellation is broadcast by publishing a task id to
 * the fanout exchange, so the private cancel queue of each listener queue receives it.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.RabbitMq.Interfaces;
using log4net;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;

namespace Welletec.Pilot.RabbitMqConnector
{
    public class RabbitExternalTasksQueueManager : IExternalTasksQueueManager
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(RabbitExternalTasksQueueManager));
        
        public const string GET_CANCEL_EXCHANGE_NAME = "cancel_exchange";
        public const string GET_BASIC_QUEUE_EXCHANGE_NAME = "pilot.tasks";
        public const string ALL_ROUTING_BINDING_KEY= "#";
        
        public readonly IConnection Connection;
        public readonly IChannel Channel;
        
        private readonly ConcurrentDictionary<string, Task<IExternalTaskListenerQueue>> _listenQueueByName = new();
        
        /// <summary>
        /// Joins the two parts with a dot: task type "ocr" and key "main" give "ocr.main". The same
        /// format names and binds listener queues, so a listener's queue name must equal the task
        /// type it should receive.
        /// </summary>
        public static string GetRoutingKey(string taskType, string routingKey)
        {
            return $"{taskType}.{routingKey}";
        }
        
        private RabbitExternalTasksQueueManager(IConnection connection, IChannel channel)
        {
            Connection = connection;
            Channel = channel;
        }

        public bool IsConnected => Channel?.IsOpen ?? false;

        public static async Task<RabbitExternalTasksQueueManager> CreateAsync(string userName, string password,
            string hostName, int port)
        {
        
            var factory = new ConnectionFactory
            {
                UserName = userName,
                Password = password,
                HostName = hostName,
                Port = port,
                ConsumerDispatchConcurrency = 32
            };

            var connection = await factory.CreateConnectionAsync();
            var channel = await connection.CreateChannelAsync();

            await channel.ExchangeDeclareAsync(exchange: GET_CANCEL_EXCHANGE_NAME, type: ExchangeType.Fanout, durable: true);
            await channel.ExchangeDeclareAsync(exchange:GET_BASIC_QUEUE_EXCHANGE_NAME, type: ExchangeType.Topic, durable: true);

            // Receives mandatory messages the broker could not route and only logs them.
            channel.BasicReturnAsync += (_, args) =>
            {
                Logger.Error("External task returned. " +
                             $"ReplyCode={args.ReplyCode}, ReplyText={args.ReplyText}, " +
                             $"Exchange={args.Exchange}, RoutingKey={args.RoutingKey}");

                return Task.CompletedTask;
            };
            
            return new RabbitExternalTasksQueueManager(connection, channel);
        }
        
        public IExternalTaskPublisher GetPublisher( string routingKey = null)
        {
            return new ExternalTaskPublisher(Channel, routingKey);
        }

        public async Task<IExternalTaskListenerQueue> GetQueueListenerAsync(string queueName, ushort prefetchCount,
            string databaseName = null)
        {
            // Later calls with the same name reuse the cached task, so their prefetch count and
            // database name have no effect.
            return await _listenQueueByName.GetOrAdd(queueName, async name => await InitializeListenerAsync(name,prefetchCount,databaseName));
        }

        private async Task<IExternalTaskListenerQueue> InitializeListenerAsync(string queueName,ushort prefetchCount, string databaseName = null)
        {
            // Without a database name the binding uses the topic wildcard, so queue "ocr.#"
            // receives tasks of type "ocr" with any routing key; with "main" it receives only
            // "ocr.main".
            var routingKey = string.IsNullOrWhiteSpace(databaseName) ? ALL_ROUTING_BINDING_KEY : databaseName;
            
            var listenQueue = await Channel.QueueDeclareAsync(queue: GetRoutingKey(queueName, routingKey), durable: true, exclusive: false, autoDelete:false);
            await Channel.QueueBindAsync(queue: listenQueue.QueueName, exchange: GET_BASIC_QUEUE_EXCHANGE_NAME,
                routingKey: GetRoutingKey(queueName, routingKey));

            // An empty name lets the broker generate one, and the queue is exclusive and
            // auto-deleted, so each listener queue gets its own copy of every cancel message.
            var cancelQueue = await Channel.QueueDeclareAsync(queue: "",durable: false,exclusive: true, autoDelete: true);
            await Channel.QueueBindAsync(queue: cancelQueue.QueueName, exchange: GET_CANCEL_EXCHANGE_NAME,
                routingKey: string.Empty);
            
            var task = Task.FromResult((IExternalTaskListenerQueue) new ExternalTaskListenerQueue(Channel,
                listenQueue.QueueName,
                cancelQueue.QueueName,
                prefetchCount));
            _listenQueueByName.TryAdd(queueName, task);
            return await task;
        }
        
        public async Task CancelTaskAsync(Guid id)
        {
            // Fanout ignores the routing key, so the serialized Guid reaches every bound cancel
            // queue.
            await Channel.BasicPublishAsync(exchange: GET_CANCEL_EXCHANGE_NAME, routingKey: string.Empty, body: ProtoSerializer.Serialize(id));
        }

        public Task<IExternalTaskPublisher> GetPublishQueueAsync(string queueName)
        {
            // The queue name is not used; the publisher has no routing key.
            return Task.FromResult(GetPublisher());
        }

        public Task<IExternalTaskListenerQueue> GetListenerQueueAsync(string queueName, ushort prefetchCount)
        {
            // Listeners obtained this way receive the named task type for every database.
            return GetQueueListenerAsync(queueName, prefetchCount);
        }

        public void Dispose()
        {
            Connection?.Dispose();
            Channel?.Dispose();
        }
    }
}
