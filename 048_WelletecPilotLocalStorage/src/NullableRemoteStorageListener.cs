/*
 * Relays remote storage, connection and notification callbacks to an IRemoteStorageListener,
 * buffering them until that listener is supplied. Until the Listener setter runs, _listener points
 * at a private ActionsAccumulator that turns each call into a queued delegate; the setter then
 * switches _listener to the real listener and replays the queue into it in arrival order. From
 * then on every call goes straight through, so callbacks raised before wiring is finished are
 * delayed rather than dropped. The setter is the only way to change the target, and it rejects
 * null.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.LocalStorage
{
    internal class NullableRemoteStorageListener : IRemoteStorageListener, IRemoteConnectionListener, IRemoteNotificationListener
    {
        /// <summary>
        /// Never null: the constructor sets it to the accumulator and only the setter replaces it,
        /// rejecting null, so the forwarding methods call it without a null check.
        /// </summary>
        private IRemoteStorageListener _listener;
        /// <summary>
        /// Holds the callbacks received before a real listener exists; it stays alive after the
        /// switch but gets nothing further, because _listener no longer refers to it.
        /// </summary>
        private readonly ActionsAccumulator _actionsAccumulator = new ActionsAccumulator();

        public NullableRemoteStorageListener()
        {
            _listener = _actionsAccumulator;
        }

        /// <summary>
        /// Write-only: there is no getter, so callers cannot read back the current target.
        /// </summary>
        public IRemoteStorageListener Listener
        {
            set
            {
                // Assigning before draining means calls that arrive during Fill go straight to the
                // new listener and can reach it ahead of older queued calls that are still being
                // replayed.
                _listener = value ?? throw new ArgumentNullException(nameof(value));
                // Replays buffered calls in FIFO order on the setter's thread. If a replayed call
                // throws, the exception leaves the setter with _listener already switched and the
                // remaining actions still queued. Setting a second listener replays whatever is
                // left in the queue, which is normally nothing.
                _actionsAccumulator.Fill(_listener);
            }
        }

        #region Implementation of IRemoteConnectionListener

        public void Connected(DDatabaseInfo info, bool isOnline)
        {
            _listener.Connected(info, isOnline);
        }

        #endregion

        #region Implementation of IRemoteStorageListener

        public void UpdateMetadata(INMetadata metadata)
        {
            _listener.UpdateMetadata(metadata);
        }

        public void UpdateObjects(IEnumerable<INObject> objects)
        {
            _listener.UpdateObjects(objects);
        }

        public void UpdateHistoryItems(IEnumerable<INHistoryItem> historyItems)
        {
            _listener.UpdateHistoryItems(historyItems);
        }

        public void UpdateNonExistentObjects(IReadOnlyCollection<Guid> ids)
        {
            _listener.UpdateNonExistentObjects(ids);
        }

        public void AddChangesets(IReadOnlyList<INChangeset> newChangesets)
        {
            _listener.AddChangesets(newChangesets);
        }

        public void SaveCompleted(INChangeset changeset)
        {
            _listener.SaveCompleted(changeset);
        }

        public void UpdatePeople(IReadOnlyList<INPerson> people)
        {
            _listener.UpdatePeople(people);
        }

        public void UpdateOrganisationUnits(IReadOnlyList<INOrganisationUnit> organisationUnits)
        {
            _listener.UpdateOrganisationUnits(organisationUnits);
        }

        public void NotifyOrganisationUnitChanged(long lastOrgUnitChangeId)
        {
            _listener.NotifyOrganisationUnitChanged(lastOrgUnitChangeId);
        }

        public void NotifyPersonChanged(long lastPersonChangeId)
        {
            _listener.NotifyPersonChanged(lastPersonChangeId);
        }

        public void ErrorOccurred(Guid identity, Exception fault)
        {
            // Both ErrorOccurred overloads are forwarded with no handling here, like every other
            // member; the target decides what an error means.
            _listener.ErrorOccurred(identity, fault); 
        }

        public void ErrorOccurred(Exception exception)
        {
            _listener.ErrorOccurred(exception);
        }

        public void UpdateSearchResult(INSearchResult searchResult)
        {
            _listener.UpdateSearchResult(searchResult);
        }

        public void UpdateGeometrySearchResult(INGeometrySearchResult searchResult)
        {
            _listener.UpdateGeometrySearchResult(searchResult);
        }

        public void UpdateNotifications(IEnumerable<INNotification> notifications)
        {
            _listener.UpdateNotifications(notifications);
        }

        public void UpdateSettings(Guid requestId, INSettings settings)
        {
            _listener.UpdateSettings(requestId, settings);
        }

        public void UpdateLocalSettings(INSettings settings)
        {
            _listener.UpdateLocalSettings(settings);
        }

        public void SettingsSaveCompleted(Guid identity)
        {
            _listener.SettingsSaveCompleted(identity);
        }

        public void UpdateCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {
            _listener.UpdateCommandResult(requestId, data, result);
        }

        public void UpdateCommandError(Guid requestId, Exception exception)
        {
            _listener.UpdateCommandError(requestId, exception);
        }

        public void NotifyCustomNotification(string name, byte[] data)
        {
            _listener.NotifyCustomNotification(name, data);
        }

        #endregion

        #region Implementation of IUpdatableAccessibleVisible

        public void UpdateAccessChange(Guid objectId)
        {
            _listener.UpdateAccessChange(objectId);
        }

        #endregion

        /// <summary>
        /// Implements the same three interfaces as its owner so it can stand in as _listener; each
        /// method records the call as a delegate instead of acting on it.
        /// </summary>
        private class ActionsAccumulator : IRemoteStorageListener, IRemoteConnectionListener, IRemoteNotificationListener
        {
            /// <summary>
            /// ConcurrentQueue lets callbacks from several threads enqueue, and Fill dequeue,
            /// without extra locking; calls made from one thread keep their order.
            /// </summary>
            private readonly ConcurrentQueue<Action<IRemoteStorageListener>> _actions = new ConcurrentQueue<Action<IRemoteStorageListener>>();

            /// <summary>
            /// Dequeues until the queue is empty, so actions enqueued while draining are replayed
            /// too; each action runs with the given listener as its argument.
            /// </summary>
            public void Fill(IRemoteStorageListener listener)
            {
                while (_actions.TryDequeue(out var action))
                {
                    action(listener);
                }
            }

            #region Implementation of IRemoteConnectionListener

            public void Connected(DDatabaseInfo info, bool isOnline)
            {
                // The lambda captures info and isOnline, so the replayed call gets exactly the
                // values seen when the call was queued.
                _actions.Enqueue(listener => listener.Connected(info, isOnline));
            }

            #endregion

            #region Implementation of IRemoteStorageListener

            public void UpdateMetadata(INMetadata metadata)
            {
                _actions.Enqueue(listener => listener.UpdateMetadata(metadata));
            }

            public void UpdateObjects(IEnumerable<INObject> objects)
            {
                // Only the sequence reference is captured, not a snapshot, so a lazily evaluated
                // enumerable is enumerated only when the listener consumes it after replay.
                _actions.Enqueue(listener => listener.UpdateObjects(objects));
            }

            public void UpdateHistoryItems(IEnumerable<INHistoryItem> historyItems)
            {
                _actions.Enqueue(listener => listener.UpdateHistoryItems(historyItems));
            }

            public void UpdateNonExistentObjects(IReadOnlyCollection<Guid> ids)
            {
                _actions.Enqueue(listener => listener.UpdateNonExistentObjects(ids));
            }

            public void AddChangesets(IReadOnlyList<INChangeset> newChangesets)
            {
                _actions.Enqueue(listener => listener.AddChangesets(newChangesets));
            }

            public void SaveCompleted(INChangeset changeset)
            {
                _actions.Enqueue(listener => listener.SaveCompleted(changeset));
            }

            public void UpdatePeople(IReadOnlyList<INPerson> people)
            {
                _actions.Enqueue(listener => listener.UpdatePeople(people));
            }

            public void UpdateOrganisationUnits(IReadOnlyList<INOrganisationUnit> organisationUnits)
            {
                _actions.Enqueue(listener => listener.UpdateOrganisationUnits(organisationUnits));
            }

            public void NotifyOrganisationUnitChanged(long lastOrgUnitChangeId)
            {
                // Value-type arguments such as this change id are captured as values, so replay
                // uses the number received: 42 stays 42 however late Fill runs.
                _actions.Enqueue(listener => listener.NotifyOrganisationUnitChanged(lastOrgUnitChangeId));
            }

            public void NotifyPersonChanged(long lastPersonChangeId)
            {
                _actions.Enqueue(listener => listener.NotifyPersonChanged(lastPersonChangeId));
            }

            public void ErrorOccurred(Guid data, Exception fault)
            {
                _actions.Enqueue(listener => listener.ErrorOccurred(data, fault));
            }

            public void ErrorOccurred(Exception exception)
            {
                _actions.Enqueue(listener => listener.ErrorOccurred(exception));
            }

            public void UpdateSearchResult(INSearchResult searchResult)
            {
                _actions.Enqueue(listener => listener.UpdateSearchResult(searchResult));
            }

            public void UpdateGeometrySearchResult(INGeometrySearchResult searchResult)
            {
                _actions.Enqueue(listener => listener.UpdateGeometrySearchResult(searchResult));
            }

            public void UpdateNotifications(IEnumerable<INNotification> notifications)
            {
                _actions.Enqueue(listener => listener.UpdateNotifications(notifications));
            }

            public void UpdateSettings(Guid requestId, INSettings settings)
            {
                _actions.Enqueue(listener => listener.UpdateSettings(requestId, settings));
            }

            public void UpdateLocalSettings(INSettings settings)
            {
                _actions.Enqueue(listener => listener.UpdateLocalSettings(settings));
            }

            public void SettingsSaveCompleted(Guid identity)
            {
                _actions.Enqueue(listener => listener.SettingsSaveCompleted(identity));
            }

            public void UpdateCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
            {
                // The data array is held by reference until replay, so changes the caller makes to
                // it before Fill runs show up in the replayed call.
                _actions.Enqueue(listener => listener.UpdateCommandResult(requestId, data, result));
            }

            public void UpdateCommandError(Guid requestId, Exception exception)
            {
                _actions.Enqueue(listener => listener.UpdateCommandError(requestId, exception));
            }

            public void NotifyCustomNotification(string name, byte[] data)
            {
                _actions.Enqueue(listener => listener.NotifyCustomNotification(name, data));
            }

            #endregion

            #region Implementation of IUpdatableAccessibleVisible

            public void UpdateAccessChange(Guid objectId)
            {
                // Like the rest, this is only queued; no listener hears about the access change
                // until the owner's setter triggers Fill.
                _actions.Enqueue(listener => listener.UpdateAccessChange(objectId));
            }

            #endregion
        }
    }
}
