/*
 * Publishes external tasks as persistent messages to the task topic exchange, routing each one by
 * its task type and the routing key fixed at construction.
 */
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.RabbitMq.Interfaces;
using log4net;
using RabbitMQ.Client;

namespace Welletec.Pilot.RabbitMqConnector
{
    internal class ExternalTaskPublisher : IExternalTaskPublisher
    {
        private readonly IChannel _channel;
        private readonly string _routingKey;
        private readonly BasicProperties _basicProperties = new()
        {
            Persistent = true
        };

        private readonly ILog _logger = LogManager.GetLogger("ExternalTaskPublisher");

        public ExternalTaskPublisher(IChannel channel, string routingKey)
        {
            _channel = channel;
            // Null or whitespace becomes empty, which gives keys such as "convert." for a task
            // type of "convert".
            _routingKey = string.IsNullOrWhiteSpace(routingKey) ? string.Empty : routingKey;
        }

        public async Task PublishToQueueAsync(INExternalTask externalTask)
        {
            _logger.Debug($"PublishToQueueAsync {externalTask.Id} {externalTask.ObjectId}");
            // Because mandatory is set, a message that no queue is bound for comes back to the
            // channel, where the manager's return handler logs it.
            await _channel.BasicPublishAsync(exchange: RabbitExternalTasksQueueManager.GET_BASIC_QUEUE_EXCHANGE_NAME,
                routingKey: RabbitExternalTasksQueueManager.GetRoutingKey(externalTask.Type, _routingKey), 
                mandatory: true, 
                basicProperties: _basicProperties, 
                body: ProtoSerializer.Serialize(externalTask));
        }
    }
}
