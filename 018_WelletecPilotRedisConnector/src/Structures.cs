using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api;
using ProtoBuf;

namespace Welletec.Pilot.RedisConnector
{
    /// <summary>
    /// Sent to other nodes when a file archive changes. The protobuf field numbers are the wire
    /// contract, so existing numbers must never be reused or renumbered.
    /// </summary>
    [ProtoContract]
    public class FileArchiveChangedNotification
    {
        [ProtoMember(1)]
        public Guid FileArchiveId { get; set; }
        [ProtoMember(2)]
        public FileArchiveRecord FaRecord { get; set; }
        [ProtoMember(3)]
        public string FileArchiveName { get; set; }
    }

    /// <summary>
    /// Fans connection-state events out to every subscribed listener. All list access is under one
    /// lock, so subscribing or unsubscribing during a notification waits until that notification
    /// finishes.
    /// </summary>
    public class RedisConnectionListenerWrapper : IRedisConnectionListener, IRedisConnectionStateProvider
    {
        readonly List<IRedisConnectionListener> _listeners = new List<IRedisConnectionListener>();
        readonly object _locker = new object();

        public void OnConnectionLost()
        {
            lock (_locker)
            {
                // Listeners run while the lock is held, so a listener that calls Subscribe or
                // Unsubscribe from another thread while being notified would deadlock.
                foreach (var l in _listeners)
                {
                    l.OnConnectionLost();
                }
            }
        }

        public void OnConnectionRestored()
        {
            lock (_locker)
            {
                foreach (var l in _listeners)
                {
                    l.OnConnectionRestored();
                }
            }
        }

        public void Subscribe(IRedisConnectionListener listener)
        {
            lock (_locker)
            {
                _listeners.Add(listener);
            }
        }

        public void Unsubscribe(IRedisConnectionListener listener)
        {
            lock (_locker)
            {
                _listeners.Remove(listener);
            }
        }
    }

    /// <summary>
    /// Field numbers 1 and 2 fix the wire order of old and new name and must stay stable across
    /// nodes.
    /// </summary>
    [ProtoContract]
    public class DatabaseRenamedNotification
    {
        [ProtoMember(1)]
        public string OldName { get; set; }
        [ProtoMember(2)]
        public string NewName { get; set; }
    }

    [ProtoContract]
    public class DatabaseDetachedNotification
    {
        [ProtoMember(1)]
        public string DbName { get; set; }        
    }
}
