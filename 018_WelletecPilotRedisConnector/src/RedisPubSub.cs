/*
 * Multiplexes in-process listeners onto one Redis channel subscription, which is made when the
 * first listener arrives and dropped when the last one leaves. Each incoming message is
 * proto-decoded once and handed to every listener, and Publish proto-encodes items onto the same
 * channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using StackExchange.Redis;

namespace Welletec.Pilot.RedisConnector
{
    public class RedisPubSub<T> : IRedisPubSub<T>, IDisposable
    {

        private readonly ISubscriber _subscriber;
        public string ChannelName { get; }
        public bool IsListening { get; private set; }
        private readonly ConcurrentHashSet<IRedisListener<T>> _listeners = new ConcurrentHashSet<IRedisListener<T>>();
        private readonly object _listenersLock = new object();

        public RedisPubSub(ISubscriber subscriber, string channelName)
        {
            _subscriber = subscriber;
            ChannelName = channelName;
        }

        /// <summary>
        /// Drops the channel subscription but leaves registered listeners in the set.
        /// </summary>
        public void Dispose()
        {
            Unsubscribe();
        }

        public void Publish(T item)
        {
            _subscriber.Publish(ChannelName, item.ConvertItemToProto<T>());
        }
        
        public void Subscribe(IRedisListener<T> redisListener)
        {
            // The lock makes the empty check and the add a single step, so two concurrent first
            // subscribers cannot both subscribe the channel.
            lock (_listenersLock)
            {
                if(!_listeners.Any())
                    Subscribe();
                _listeners.TryAdd(redisListener);
            }

        }
        
        public void UnSubscribe(IRedisListener<T> redisListener)
        {
            lock (_listenersLock)
            {
                _listeners.TryRemove(redisListener);
                if (!_listeners.Any())
                    Unsubscribe();
            }
           
        }
        
        
        private void Subscribe()
        {
            _subscriber.Subscribe(ChannelName, OnMessage);
            IsListening = true;
        }
        
        private void Unsubscribe()
        {
            _subscriber.Unsubscribe(ChannelName);
            IsListening = false;
        }
        
        
        /// <summary>
        /// Runs as the subscriber's callback and reads the listener set without the lock; a
        /// listener that throws stops the listeners after it from getting that message.
        /// </summary>
        private void OnMessage(RedisChannel channel, RedisValue value)
        {
            var result = value.ParseProtoResult<T>();
            foreach (var listener in _listeners)
            {
                listener.Notify(result);
            }
        }

    }
}
