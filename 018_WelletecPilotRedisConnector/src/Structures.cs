/*
 * Declares protobuf-serialized notification payloads about file archives and databases, and a
 * thread-safe broadcaster of Redis connection-state events.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api;
using ProtoBuf;

namespace Welletec.Pilot.RedisConnector
{
    /// <summary>
    /// ProtoMember numbers are the wire field tags; changing one breaks reading payloads written
    /// with the old numbering.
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
    /// Fans connection-state events out to every subscribed listener. Callbacks run on a snapshot
    /// of the list, so a listener may subscribe or unsubscribe during a notification; the change
    /// applies from the next event.
    /// </summary>
    public class RedisConnectionListenerWrapper : IRedisConnectionListener, IRedisConnectionStateProvider
    {
        readonly List<IRedisConnectionListener> _listeners = new List<IRedisConnectionListener>();
        /// <summary>
        /// Guards only the listener list; callbacks run outside the lock, so a listener that
        /// subscribes or unsubscribes from inside a callback cannot deadlock.
        /// </summary>
        readonly object _locker = new object();

        public void OnConnectionLost()
        {
            IRedisConnectionListener[] listeners;
            lock (_locker)
            {
                listeners = _listeners.ToArray();
            }

            foreach (var l in listeners)
            {
                // An exception from one listener propagates and stops the remaining listeners from
                // being notified.
                l.OnConnectionLost();
            }
        }

        public void OnConnectionRestored()
        {
            IRedisConnectionListener[] listeners;
            lock (_locker)
            {
                listeners = _listeners.ToArray();
            }

            foreach (var l in listeners)
            {
                l.OnConnectionRestored();
            }
        }

        /// <summary>
        /// Duplicates are not checked, so a listener subscribed twice is notified twice per event.
        /// </summary>
        public void Subscribe(IRedisConnectionListener listener)
        {
            lock (_locker)
            {
                _listeners.Add(listener);
            }
        }

        /// <summary>
        /// Removes only the first occurrence; unsubscribing an unknown listener does nothing.
        /// </summary>
        public void Unsubscribe(IRedisConnectionListener listener)
        {
            lock (_locker)
            {
                _listeners.Remove(listener);
            }
        }
    }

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
