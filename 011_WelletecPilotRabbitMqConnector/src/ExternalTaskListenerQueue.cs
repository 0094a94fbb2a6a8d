/*
 * Consumes external tasks from one durable queue and cancel messages from a separate queue on a
 * shared channel, and hands each message to every subscribed listener. Consumption starts when the
 * first listener subscribes and is cancelled when the last one leaves. The lock guards the
 * listener list and the started flag. A task is acknowledged only when every listener returns true
 * and is requeued otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.RabbitMq.Interfaces;
using log4net;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;

namespace Welletec.Pilot.RabbitMqConnector;

public class ExternalTaskListenerQueue : IExternalTaskListenerQueue
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(ExternalTaskListenerQueue));
    private readonly IChannel _channel;
    private readonly string _queueName;
    private readonly string _cancelQueueName;
    private readonly ushort _prefetchCount;
    private readonly List<IExternalTasksListener> _listeners = [];
    private readonly object _lockObject = new();
    
    /// <summary>
    /// Stays true while stopping, so a Subscribe in that window does not start a second consumer;
    /// StopListeningAsync decides afterwards whether to restart.
    /// </summary>
    private bool _isStarted;  
    private string _consumerTag;
    private string _consumerTagCancel;

    public ExternalTaskListenerQueue(IChannel channel, string queueName, string cancelQueueName, ushort prefetchCount)
    {
        _channel = channel;
        _queueName = queueName;
        _cancelQueueName = cancelQueueName;
        _prefetchCount = prefetchCount;
    }

    public void Subscribe(IExternalTasksListener listener)
    {
        lock (_lockObject)
        {
            _listeners.Add(listener);
            if (_isStarted) 
                return;
            
            _isStarted = true;
            // Fire-and-forget: startup errors are logged and reset the flag rather than reaching
            // the caller.
            _ = StartListeningAsync();
        }
    }

    public void Unsubscribe(IExternalTasksListener listener)
    {
        lock (_lockObject)
        {
            _listeners.Remove(listener);
            if (_listeners.Any()) 
                return;
            
            _ = StopListeningAsync();
        }
    }

    public void Dispose()
    {
        UnSubscribeAll();
    }

    private async Task StartListeningAsync()
    {
        try
        {
            // Sets a per-consumer limit on unacknowledged task deliveries; a prefetch size of 0
            // sets no byte limit.
            await _channel.BasicQosAsync(prefetchSize: 0, prefetchCount: _prefetchCount, global: false);
            await BindToCancelExchangeAsync();
            var consumer = new AsyncEventingBasicConsumer(_channel);
            consumer.ReceivedAsync += ReceivedTaskFromRabbiMqAsync;
            // Manual acknowledgement keeps a delivery with the broker until the handler acks or
            // nacks it.
            _consumerTag = await _channel.BasicConsumeAsync(queue: _queueName, autoAck: false, consumer: consumer);
        }
        catch (Exception ex)
        {
            _isStarted = false;
            Logger.Error(ex);
        }
    }

    private async Task BindToCancelExchangeAsync()
    {
        var consumer = new AsyncEventingBasicConsumer(_channel);
        consumer.ReceivedAsync += CancelTaskAsync;
        
        // Cancel messages are acknowledged on delivery and are not redelivered.
        _consumerTagCancel = await _channel.BasicConsumeAsync(queue: _cancelQueueName,
            autoAck: true, 
            consumer: consumer);
    }
      
    private async Task StopListeningAsync()
    {
        try
        {
            await _channel.BasicCancelAsync(consumerTag: _consumerTag);
            await _channel.BasicCancelAsync(consumerTag: _consumerTagCancel);
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
        lock (_lockObject)
        {
            // Listeners that subscribed while the consumers were being cancelled trigger a fresh
            // start; otherwise the flag is cleared.
            if (_listeners.Any())
                _ = StartListeningAsync();
            else
                _isStarted = false;
        }
    }
        
    private async Task ReceivedTaskFromRabbiMqAsync(object sender, BasicDeliverEventArgs args)
    {
        var externalTask = ProtoSerializer.Deserialize<DExternalTask>(args.Body.ToArray());
        List<IExternalTasksListener> localCopy;
        lock (_lockObject)
        {
            // Listeners are called on a snapshot, so Subscribe and Unsubscribe can run while they
            // are awaited.
            localCopy = _listeners.ToList();
        }

        try
        {
            var listenerTasks = localCopy.Select(listener => listener.ExternalTaskReceivedAsync(externalTask));
            var results = await Task.WhenAll(listenerTasks);

            // All over an empty result set is true, so a task that arrives with no listeners is
            // acked and dropped. A single false result requeues the task for every listener,
            // including those that accepted it.
            if (results.All(x => x))
                await _channel.BasicAckAsync(args.DeliveryTag, multiple: false);
            else
                await _channel.BasicNackAsync(args.DeliveryTag, multiple: false, requeue: true);
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            // A throwing listener still leads to an ack, so the task is not redelivered.
            await _channel.BasicAckAsync(args.DeliveryTag, multiple: false);
        }
    }

    private async Task CancelTaskAsync(object sender, BasicDeliverEventArgs args)
    {
        var taskId = ProtoSerializer.Deserialize<Guid>(args.Body.ToArray());
        List<IExternalTasksListener> localCopy;
        lock (_lockObject)
        {
            localCopy = _listeners.ToList();
        }

        await Task.WhenAll(localCopy.Select(listener => listener.CancelReceivedAsync(taskId)));
    }
    
    private void UnSubscribeAll()
    {
        lock (_lockObject)
        {
            _listeners.Clear();
            _ = StopListeningAsync();
        }
    }
}
