/*
 * Runs each storage request and server notification on one background worker thread by queuing it
 * as a closure. The worker peeks at the head of the queue and connects through the connector if it
 * is offline. It then runs the closure and dequeues it only if the connection still holds, so a
 * call that fails with a transport or server-offline error is retried after reconnecting. Failed
 * connection attempts are spaced by ReconnectTimeout milliseconds. A null entry ends the worker;
 * Stop and ForceOffline insert it, and queued work only runs once Start has launched the thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Transport;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    /// <summary>
    /// Implements the storage interface and the server callback, so it can sit between callers and
    /// the real storage and callback objects and forward each call to them through the queue.
    /// </summary>
    class RemoteObjectStorageThread : IRemoteObjectStorage, IServerCallback
    {
        /// <summary>
        /// Serves as both the work list and the monitor: every access locks it, Wait and Pulse on
        /// it park and wake the worker, and a null entry means stop.
        /// </summary>
        private readonly Queue<Action> _actions = new Queue<Action>();
        private readonly IRemoteObjectStorage _objectStorage;
        private readonly IServerCallback _callback;
        private readonly IConnector _connector;
        private readonly IConnectionListener _connectionListener;
        private readonly IExceptionListener _exceptionListener;
        public int ReconnectTimeout { get; set; }
        /// <summary>
        /// Set true only after the connector connects. Disconnect clears it, and so does a
        /// transport or server-offline failure in Execute. Processing reads it before and after
        /// each action to decide whether to reconnect, retry or dequeue.
        /// </summary>
        private bool _isConnected;

        public RemoteObjectStorageThread(IExceptionListener exceptionListener,
                                         IConnectionListener connectionListener,
                                         IRemoteObjectStorage objectStorage, 
                                         IServerCallback callback, 
                                         IConnector connector)
        {
            if (objectStorage == null)
            {
                throw new ArgumentNullException("objectStorage");
            }
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }
            if (exceptionListener == null)
            {
                throw new ArgumentNullException("exceptionListener");
            }
            if (connectionListener == null)
            {
                throw new ArgumentNullException("connectionListener");
            }
            if (connector == null)
            {
                throw new ArgumentNullException("connector");
            }
            _objectStorage = objectStorage;
            _callback = callback;
            _connector = connector;
            _connectionListener = connectionListener;
            _exceptionListener = exceptionListener;
            // The default waits 5000 ms between failed connection attempts.
            ReconnectTimeout = 5000;
        }

        public void Start()
        {
            var thread = new Thread(Processing) {IsBackground = true};
            thread.Start();
            // The empty action wakes the worker so that it tries to connect at once, even with no
            // real request queued.
            Enqueue(() => { });
        }

        public void Stop()
        {
            lock (_actions)
            {
                // Clearing drops all pending requests, so the null becomes the head and the
                // worker's next Peek returns it and leaves the loop.
                _actions.Clear();
                _actions.Enqueue(null);
                Monitor.Pulse(_actions);
            }
        }

        public void ForceOffline()
        {
            Stop();
            // Disconnect runs here on the caller's thread, so the connection is closed without
            // waiting for the worker to reach its null entry.
            Disconnect();
            _connectionListener.Disconnected();
        }

        private void Processing()
        {
            // Peek blocks until an entry exists and does not remove it, so an action stays at the
            // head until it has run while connected.
            for (var action = Peek(); action != null; action = Peek())
            {
                if (!_isConnected)
                {
                    Connect();
                }
                if (!_isConnected)
                {
                    // Reconnection attempts are spaced out here instead of being retried in a
                    // tight loop.
                    Thread.Sleep(ReconnectTimeout);
                    continue;
                }
                Execute(action);
                // If the action threw a TransportException, the flag is now false and the action
                // stays queued. For example, if SaveChanges fails that way, Disconnected is
                // reported, the next pass reconnects, and SaveChanges runs again. Other exceptions
                // go to the exception listener, and the action is still removed.
                if (_isConnected)
                {
                    Remove(action);
                }
            }
            // Reached only after Peek returns the null stop entry.
            if (_isConnected)
            {
                Disconnect();
            }
        }

        private void Enqueue(Action action)
        {
            lock (_actions)
            {
                _actions.Enqueue(action);
                Monitor.Pulse(_actions);
            }
        }

        private Action Peek()
        {
            Action action;
            lock (_actions)
            {
                // The loop re-checks the count after each wake-up, so a pulse that finds the queue
                // still empty puts the worker back to waiting.
                while (_actions.Count == 0)
                {
                    Monitor.Wait(_actions);
                }
                action = _actions.Peek();
            }
            return action;
        }

        private void Remove(Action action)
        {
            lock (_actions)
            {
                if (_actions.Count == 0)
                {
                    return;
                }
                // The head is compared with the action that just ran, because Stop may have
                // cleared the queue and queued null in the meantime; then nothing is removed and
                // the null stays in place.
                if (_actions.Peek() == action)
                {
                    _actions.Dequeue();
                }
            }
        }

        private void Execute(Action action)
        {
            try
            {
                action();
            }
            catch (TransportException)
            {
                _isConnected = false;
                _connectionListener.Disconnected();
            }
            catch (PilotServerOfflineException)
            {
                _isConnected = false;
                _connectionListener.Disconnected();
            }
            catch (Exception e)
            {
                _exceptionListener.HandleError(e);
            }
        }

        /// <summary>
        /// Transport and server-offline errors leave the worker offline, so it sleeps and retries.
        /// Any other error calls ForceOffline, so the next Peek returns null and the worker ends.
        /// </summary>
        private void Connect()
        {
            try
            {
                _connectionListener.Connecting();
                _connector.Connect();
                _isConnected = true;
                _connectionListener.Connected();
            }
            catch (TransportException e)
            {
                _connectionListener.ConnectionError(e);
                Disconnect();
            }
            catch (PilotServerOfflineException e)
            {
                _connectionListener.ConnectionError(e);
                Disconnect();
            }
            catch (Exception e)
            {
                _connectionListener.ConnectionError(e);
                ForceOffline();
            }
        }

        private void Disconnect()
        {
            try
            {
                _connector.Disconnect();
                // The flag is cleared only if the connector's Disconnect returns normally; if it
                // throws, the error is reported and the flag keeps its value.
                _isConnected = false;
            }
            catch (Exception e)
            {
                _connectionListener.ConnectionError(e);
            }
        }

        #region IServerCallback
        public void ConnectorFaulted()
        {
            _connectionListener.Disconnected();
            Disconnect();
            // The empty action wakes the worker so that it reconnects even when nothing else is
            // queued.
            Enqueue(() => { });
        }
        #endregion

        #region IRemoteObjectStorage
        public void LoadMetadata(long localVersion)
        {
            Enqueue(() => _objectStorage.LoadMetadata(localVersion));
        }

        public void LoadObjects(IEnumerable<Guid> ids)
        {
            // Each item yielded by Section(100) becomes its own queued request, so after a
            // reconnect only the unfinished item is retried. The loop variable is captured fresh
            // for each closure.
            foreach (var sectionCopy in ids.Section(100))
            {
                Enqueue(() => _objectStorage.LoadObjects(sectionCopy));
            }
        }

        public void LoadChangesets(long first, long last)
        {
            Enqueue(() => _objectStorage.LoadChangesets(first, last));
        }

        public void SaveChanges(NChangesetData changesetData)
        {
            Enqueue(() => _objectStorage.SaveChanges(changesetData));
        }

        public void LoadPeople()
        {
            Enqueue(() => _objectStorage.LoadPeople());
        }

        public void CreateFileBody(DFileBody fileBody)
        {
            Enqueue(() => _objectStorage.CreateFileBody(fileBody));
        }

        public void LoadOrganisationUnits()
        {
            Enqueue(() => _objectStorage.LoadOrganisationUnits());
        }

        public void AddSearch(DSearchDefinition searchDefinition)
        {
            Enqueue(() => _objectStorage.AddSearch(searchDefinition));
        }

        public void RemoveSearch(Guid searchDefinitionId)
        {
            Enqueue(() => _objectStorage.RemoveSearch(searchDefinitionId));
        }

        public void LoadLicenceInformation()
        {
            Enqueue(() => _objectStorage.LoadLicenceInformation());
        }

        public void GeometrySearch(DGeometrySearchDefinition searchDefinition)
        {
            Enqueue(() => _objectStorage.GeometrySearch(searchDefinition));
        }
        #endregion

        #region IModelCallback
        /// <summary>
        /// Server notifications go through the same queue as storage requests. They therefore reach
        /// the callback on the worker thread, in arrival order, and only while connected.
        /// </summary>
        public void NotifyChangeset(DChangeset changeset)
        {
            Enqueue(() => _callback.NotifyChangeset(changeset));
        }

        public void NotifyOrganisationUnitChangeset(OrganisationUnitChangeset changeset)
        {
            Enqueue(() => _callback.NotifyOrganisationUnitChangeset(changeset));
        }

        public void NotifyPersonChangeset(PersonChangeset changeset)
        {
            Enqueue(() => _callback.NotifyPersonChangeset(changeset));
        }

        public void NotifyDMetadataChangeset(DMetadataChangeset changeset)
        {
            Enqueue(() => _callback.NotifyDMetadataChangeset(changeset));
        }

        public void NotifySearchResult(DSearchResult searchResult)
        {
            Enqueue(() => _callback.NotifySearchResult(searchResult));
        }

        public void NotifyGeometrySearchResult(DGeometrySearchResult searchResult)
        {
            Enqueue(() => _callback.NotifyGeometrySearchResult(searchResult));
        }

        public void NotifyDNotificationChangeset(DNotificationChangeset changeset)
        {
            Enqueue(() => _callback.NotifyDNotificationChangeset(changeset));
        }
        #endregion
    }
}
