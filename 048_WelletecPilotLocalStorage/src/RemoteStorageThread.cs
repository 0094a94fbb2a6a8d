/*
 * Wraps an IRemoteStorage so each call becomes an action queued on one of two queues: the slow
 * queue for SaveChanges and the fast queue for everything else. Each queue has its own background
 * worker thread. A worker peeks at the head action and, if not connected, connects under a shared
 * lock, sleeping ReconnectTimeout when that fails. It then runs the action and dequeues it only
 * after success or a non-reconnect error, so actions that hit connection errors stay at the head
 * and are retried. A null entry is the stop marker; an exiting worker disconnects and sets
 * _waitDisconnect, which Stop waits on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Transport;
using log4net;

namespace Welletec.Pilot.LocalStorage
{
    class RemoteStorageThread: IRemoteStorage
    {
        private readonly IRemoteStorage _storage;
        private readonly IConnector _connector;
        private readonly IConnectionListenerInvoker _connectionListener;
        private readonly IExceptionListener _exceptionListener;
         /// <summary>
         /// Shared by both workers and the public methods; Processing checks it again inside
         /// _locker so only one worker runs Connect at a time.
         /// </summary>
         bool   _isConnected;
        public int ReconnectTimeout { get; set; }

        /// <summary>
        /// Each queue is also its own monitor, used with Monitor.Wait and Pulse in Peek, Enqueue
        /// and StopQueue.
        /// </summary>
        private readonly Queue<Action> _fastQueue = new Queue<Action>();
        private readonly Queue<Action> _slowQueue = new Queue<Action>();
        private readonly object _locker = new object();
        /// <summary>
        /// Stop resets this event and then waits only until the first exiting worker sets it.
        /// </summary>
        private readonly AutoResetEvent _waitDisconnect = new AutoResetEvent(false);
        private static readonly ILog Logger = LogManager.GetLogger(typeof(RemoteStorageThread));

        public RemoteStorageThread(IExceptionListener exceptionListener, IConnectionListenerInvoker connectionListener, IRemoteStorage storage, IConnector connector, int reconnectTimeout)
        {
            if (storage == null) throw new ArgumentNullException("storage");
            if (connector == null) throw new ArgumentNullException("connector");
            if (connectionListener == null) throw new ArgumentNullException("connectionListener");
            if (exceptionListener == null) throw new ArgumentNullException("exceptionListener");
            _storage = storage;
            _connector = connector;
            _connectionListener = connectionListener;  
            _exceptionListener = exceptionListener;

            ReconnectTimeout = reconnectTimeout;
        }

        /// <summary>
        /// Each call creates two new threads. DoEvents queues an empty action so the fast worker
        /// connects at once.
        /// </summary>
        public void Start()
        {
            var fastThread = new Thread(() => Processing(_fastQueue)) { IsBackground = true, Name = GetType().Name + "_fast" };
            var slowThread = new Thread(() => Processing(_slowQueue)) { IsBackground = true, Name = GetType().Name + "_slow" };

            fastThread.Start();
            slowThread.Start();

            DoEvents();
        }

        /// <summary>
        /// Clearing first removes the null markers left by Stop, which workers peek but never
        /// dequeue; new workers would otherwise exit at once.
        /// </summary>
        public void Restart()
        {
            Clear(_fastQueue);
            Clear(_slowQueue);
            Start();
        }

        private void Clear(Queue<Action> actions)
        {
            lock (actions)
            {
                actions.Clear();
            }
        }

        /// <summary>
        /// Pending actions are discarded. A worker running an action finishes it before it sees the
        /// marker. When not connected, Stop returns without waiting.
        /// </summary>
        public void Stop()
        {
            _waitDisconnect.Reset();
            StopQueue(_fastQueue);
            StopQueue(_slowQueue);

            if (!_isConnected)
                return;

            _waitDisconnect.WaitOne();
        }

        private void StopQueue(Queue<Action> actions)
        {
            lock (actions)
            {
                actions.Clear();
                // Pulse wakes a worker blocked in Peek so it sees the null marker.
                actions.Enqueue(null);
                Monitor.Pulse(actions);
            }
        }

        /// <summary>
        /// When reached from Connect on a worker thread after _connector.Connect threw,
        /// _isConnected is still false, so Stop does not wait for the event that this same thread
        /// would set.
        /// </summary>
        public void ForceOffline()
        {
            Stop();
            Disconnect();
            _connectionListener.Disconnected(null);
        }

        public void BreakConnection()
        {
            _connector.BreakConnection();
            _connectionListener.Disconnected(null);
            // With the flag cleared, the next worker iteration goes through Connect again.
            _isConnected = false;
        }

        public void RestoreConnection()
        {
            try
            {
                _connector.RestoreConnection();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Failures are logged and reported rather than thrown, and DoEvents still wakes
                // the fast worker so it tries to connect.
                _connectionListener.ConnectionError(ex);
            }
            DoEvents();
        }
        
        private void Processing(Queue<Action> actions)
        {
            while (true)
            {
                // Blocks until an entry exists; the action stays in the queue until Remove.
                var action = Peek(actions);
                
                if (action == null)
                {
                    break;
                }

                if (!_isConnected)
                {
                    lock (_locker)
                    {
                        if (!_isConnected)
                            Connect();

                        // Sleeping while holding _locker also stalls the other worker at this
                        // lock, so both retry on the same ReconnectTimeout cadence.
                        if (!_isConnected)
                            Thread.Sleep(ReconnectTimeout);
                    }
                }

                // When Execute returns false the action remains at the head and is run again after
                // reconnecting.
                if (_isConnected && Execute(action))
                {
                    // Remove checks the head by reference because Stop or Restart may have cleared
                    // the queue while the action ran.
                    Remove(actions, action);
                }
            }

            // Reached only after the null marker; whichever worker exits while connected closes
            // the shared connection.
            lock (_locker)
            {
                if (_isConnected)
                    Disconnect();
                
                _waitDisconnect.Set();
            }
        }

        private void EnqueueFast(Action action)
        {
            Enqueue(_fastQueue, action);
        }

        private void  EnqueueSlow(Action action)
        {
            Enqueue(_slowQueue, action);
        }

        private void DoEvents()
        {
            EnqueueFast(() => { });
        }

        private void Enqueue(Queue<Action> actions, Action action)
        {
            lock (actions)
            {
                actions.Enqueue(action);
                Monitor.Pulse(actions);
            }
        }

        private Action Peek(Queue<Action> actions)
        {
            lock (actions)
            {
                // Waiting in a loop handles wakeups that arrive while the queue is still empty.
                while (actions.Count == 0)
                    Monitor.Wait(actions);
                return actions.Peek();
            }
        }

        private void Remove(Queue<Action> actions, Action action)
        {
            lock (actions)
            {
                if (actions.Count == 0)
                    return;
                if (actions.Peek() == action)
                    actions.Dequeue();
            }
        }

        /// <summary>
        /// True means the action is finished and can be dropped: it succeeded, or its error went to
        /// the exception listener. False marks the connection as lost and keeps the action for
        /// retry.
        /// </summary>
        private bool Execute(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception ex)
            {
                // A wrapped UnauthorizedException only reports the disconnection, while the bare
                // one at the next check also goes to HandleError.
                if (ex is UnauthorizedAccessException && ex.InnerException is UnauthorizedException)
                {
                    _isConnected = false;
                    _connectionListener.Disconnected(ex);
                    return false;
                }

                if (ex is UnauthorizedException)
                {
                    _isConnected = false;
                    _connectionListener.Disconnected(ex);
                    _exceptionListener.HandleError(ex);
                    return false;
                }

                // Errors that ReconnectCouldHelp accepts are treated as connection loss, not as a
                // failed action.
                if (ex.ReconnectCouldHelp())
                {
                    _isConnected = false;
                    _connectionListener.Disconnected(ex);
                    return false;
                }
                _exceptionListener.HandleError(ex);
                return true;
            }
        }

        private void Connect()
        {
            try
            {
                // Listeners see Connecting, then Connected only once _isConnected is true.
                _connectionListener.Connecting();
                _connector.Connect();
                _isConnected = true;
                _connectionListener.Connected();
            }
            catch (Exception ex)
            {
                // For recoverable failures the worker returns to Processing, sleeps
                // ReconnectTimeout and tries again.
                if (ex.ReconnectCouldHelp())
                {
                    _connectionListener.ConnectionError(ex);
                    Disconnect(); // Проверка, что соединение закрыто
                    return;
                }

                Logger.Error("Возникло иключение, блокирующее попытки переподключения к серверу", ex);
                // Other failures stop both queues, so no action runs until Start or Restart.
                ForceOffline(); //До перезапуска ничего делать не сможем
                _connectionListener.ConnectionError(ex);
            }
        }

        private void Disconnect()
        {
            try
            {
                _connector.Disconnect();
                _isConnected = false;
            }
            catch (Exception ex)
            {
               // On failure _isConnected keeps its previous value.
               _connectionListener.ConnectionError(ex);
            }
        }

        /// <summary>
        /// Reached through the wrapper's ConnectionLost. Only an UnauthorizedException goes to
        /// HandleError; DoEvents then wakes the fast worker to reconnect.
        /// </summary>
        public void ConnectorFaulted(Exception ex)
        {
            if (ex is UnauthorizedException) _exceptionListener.HandleError(ex);
            _connectionListener.Disconnected(ex);
            Disconnect();
            DoEvents();
        }

        #region Enqueue Operations
        public void LoadMetadata(long localVersion)
        {
            EnqueueFast(() => _storage.LoadMetadata(localVersion));
        }

        /// <summary>
        /// Ids go out in batches of 100, each its own action, so a reconnect error retries only the
        /// batch that failed.
        /// </summary>
        public void LoadObjects(IEnumerable<Guid> ids)
        {
            foreach (ReadOnlyCollection<Guid> section in ids.Section(100))
            {
                // sectionCopy gives each closure its own batch.
                ReadOnlyCollection<Guid> sectionCopy = section;
                EnqueueFast(() => _storage.LoadObjects(sectionCopy));
            }
        }


        public void LoadHistoryItems(IEnumerable<Guid> ids)
        {
            // Unlike LoadObjects, the ids go as one unsplit action, captured as the sequence
            // itself.
            EnqueueFast(() => _storage.LoadHistoryItems(ids));
        }

        public void LoadChangesets(long first, long last)
        {
            EnqueueFast(() => _storage.LoadChangesets(first, last));
        }

        public void SaveChanges(INChangesetData changesetData)
        {
            // The only call on the slow queue, so saving runs on its own worker apart from the
            // fast-queue loads.
            EnqueueSlow(() => _storage.SaveChanges(changesetData));
        }

        public void LoadPeople()
        {
            EnqueueFast(() => _storage.LoadPeople());
        }

        public void LoadPeople(long lastKnownChange)
        {
            EnqueueFast(() => _storage.LoadPeople(lastKnownChange));
        }

        public void LoadOrganisationUnits()
        {
            EnqueueFast(() => _storage.LoadOrganisationUnits());
        }

        public void LoadOrganisationUnits(long lastKnownChange)
        {
            EnqueueFast(() => _storage.LoadOrganisationUnits(lastKnownChange));
        }

        public void AddSearch(DSearchDefinition searchDefinition)
        {
            EnqueueFast(() => _storage.AddSearch(searchDefinition));
        }

        public void RemoveSearch(Guid searchDefinitionId)
        {
            EnqueueFast(() => _storage.RemoveSearch(searchDefinitionId));
        }

        public void LoadLicenseInformation()
        {
            EnqueueFast(() => _storage.LoadLicenseInformation());
        }

        public void LoadLicenseInformation(int productId, IRemoteLicenseListener listener)
        {
            EnqueueFast(() => _storage.LoadLicenseInformation(productId, listener));
        }

        public void ConsumeLicense(int productId, IRemoteLicenseListener listener)
        {
            // While offline the request is dropped with no callback to the listener.
            if (!_isConnected) // чтобы не копились запросы, и не захватывались сразу все лицнезии
            {
                return;
            }
            EnqueueFast(() => _storage.ConsumeLicense(productId, listener));
        }

        public void ReleaseLicense(int productId)
        {
            EnqueueFast(() => _storage.ReleaseLicense(productId));
        }

        public void LoadCommonSettings(Guid requestId)
        {
            EnqueueFast(() => _storage.LoadCommonSettings(requestId));
        }

        public void LoadPersonalSettings(Guid requestId)
        {
            EnqueueFast(() => _storage.LoadPersonalSettings(requestId));
        }

        public void ChangeSettings(INSettingsChange change)
        {
            EnqueueFast(() => _storage.ChangeSettings(change));
        }

        public void UpdatePerson(DPersonUpdateInfo updateInfo)
        {
            EnqueueFast(() => _storage.UpdatePerson(updateInfo));
        }

        public void UpdateOrganisationUnit(DOrganisationUnitUpdateInfo updateInfo)
        {
            EnqueueFast(() => _storage.UpdateOrganisationUnit(updateInfo));
        }

        public void InvokeServerCommand(string commandName, Guid requestId, byte[] data)
        {
            EnqueueFast(() => _storage.InvokeServerCommand(commandName, requestId, data));
        }

        public void SendCustomNotification(string name, byte[] data)
        {
            EnqueueFast(() => _storage.SendCustomNotification(name, data));
        }

        public void SubscribeCustomNotifications(string name)
        {
            EnqueueFast(() => _storage.SubscribeCustomNotifications(name));
        }

        public void UnsubscribeCustomNotifications(string name)
        {
            EnqueueFast(() => _storage.UnsubscribeCustomNotifications(name));
        }

        public void CreateExternalTask(INExternalTask task)
        {
            EnqueueFast(() => _storage.CreateExternalTask(task));
        }

        public void CancelTask(Guid id)
        {
            EnqueueFast(() => _storage.CancelTask(id));
        }

        #endregion
    }
}
