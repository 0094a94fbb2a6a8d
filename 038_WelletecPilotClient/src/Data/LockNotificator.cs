/*
 * Watches object updates from the data provider and publishes a lock-state-changed event when a
 * lock that concerns the current person is taken or released. UpdatePerson sets whose locks count,
 * and UpdateObjects compares each object's new state info with the one last recorded for that id.
 * Only these two callbacks do anything; the remaining listener callbacks have empty bodies.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Common.Arguments;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Data
{
    internal class LockNotificator : IDataProviderListener
    {
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Stays 0 until UpdatePerson receives a non-null person, so lock checks made before that
        /// compare against id 0.
        /// </summary>
        private int _currentPersonId;
        /// <summary>
        /// Holds the last state info seen for each object id. The first update for an id only
        /// records it, so an object seen for the first time never raises an event.
        /// </summary>
        private readonly Dictionary<Guid, INStateInfo> _lockStates = new Dictionary<Guid, INStateInfo>();

        public LockNotificator(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public void UpdateObjects(IEnumerable<INObject> updated)
        {
            foreach (var nObject in updated)
            {
                INStateInfo lockInfo = null;
                if (_lockStates.TryGetValue(nObject.Id, out lockInfo))
                {
                    // The comparison runs before the overwrite below, because the stored value is
                    // the previous state it needs.
                    RaiseLockStateChangedEvent(nObject.StateInfo, lockInfo);
                }
                _lockStates[nObject.Id] = nObject.StateInfo;
            }
        }

        private void RaiseLockStateChangedEvent(INStateInfo newLockInfo, INStateInfo oldLockInfo)
        {
            // && binds tighter than ||, so this reads as (the state changed and the object is now
            // locked by the current person) or (the current person held the old info and the new
            // info is unlocked). Example with current person 5: the old State is not Locked and
            // the new one is Locked with PersonId 5, so the first test fires. Alternatively the
            // old PersonId is 5 and the new GetLockState() is Unlocked, so the second test fires
            // whatever the State values are.
            if (oldLockInfo.State != newLockInfo.State && IsLockedByCurrentPerson(newLockInfo) || IsUnlockedLockedByCurrentPerson(newLockInfo, oldLockInfo))
                _eventAggregator.Publish(new LockStateChangedEventArgs());
        }

        private bool IsUnlockedLockedByCurrentPerson(INStateInfo newLockInfo, INStateInfo oldLockInfo)
        {
            // Reads GetLockState() on the new info, while IsLockedByCurrentPerson reads State
            // directly.
            return oldLockInfo.PersonId == _currentPersonId && newLockInfo.GetLockState() == LockState.Unlocked;
        }

        private bool IsLockedByCurrentPerson(INStateInfo newLockInfo)
        {
            // Together with the state-changed test in the caller, a repeated update of an object
            // that stays locked by the current person does not pass the first test again.
            return newLockInfo.PersonId == _currentPersonId && newLockInfo.State == ObjectState.Locked;
        }

        public void UpdatePerson(INPerson person)
        {
            // A null person is ignored, so the previous id is kept rather than reset.
            if (person != null)
                _currentPersonId = person.Id;
        }

        void IDataProviderListener.UpdateMetadata(INMetadata metadata)
        {
        }

        void IDataProviderListener.UpdateNonExistentObjects(IEnumerable<Guid> ids)
        {
        }

        void IDataProviderListener.NotInCache(IEnumerable<Guid> ids)
        {
        }

        void IDataProviderListener.UpdatePeople(IEnumerable<INPerson> people)
        {
        }

        void IDataProviderListener.UpdateOrganisationUnits(IEnumerable<INOrganisationUnit> organisationUnits)
        {
        }

        void IDataProviderListener.UpdateLocalSearchResult(INSearchResult searchResult)
        {
        }

        void IDataProviderListener.UpdateRemoteSearchResult(INSearchResult searchResult)
        {
        }

        void IDataProviderListener.UpdateGeometrySearchResult(INGeometrySearchResult searchResult)
        {
        }

        void IDataProviderListener.LocalChangeCompleted(Guid identity, IReadOnlyList<INChange> changes)
        {
        }

        void IDataProviderListener.RemoteChangeCompleted(Guid identity)
        {
        }

        void IDataProviderListener.LocalChangeError(Guid identity, Exception exception)
        {
        }

        void IDataProviderListener.RemoteChangeError(Guid identity, Exception exception)
        {
        }

        void IDataProviderListener.UploadProgress(long completed, long total)
        {
        }

        void IDataProviderListener.UpdateDatabaseInfo(Guid databaseId)
        {
        }

        void IDataProviderListener.UpdateNotifications(IEnumerable<INNotification> notifications)
        {
        }

        void IDataProviderListener.NotifyOfRestoredObject(INObject nObject, INType type, string outputPath)
        {
        }

        public void NotifySyncStateChanged(IEnumerable<Guid> ids)
        {
        }

        void IDataProviderListener.UpdateLocalSettings(Guid requestId, INSettings settings)
        {
        }

        void IDataProviderListener.UpdateRemoteSettings(Guid requestId, INSettings settings)
        {
        }

        void IDataProviderListener.SettingsChangeCompleted(Guid identity)
        {
        }

        void IDataProviderListener.UpdateReadAnnotationCorrespondence(Guid annotationId, IEnumerable<Guid> correspondenceIds)
        {
        }

        void IDataProviderListener.UpdateCleanableFileIds(Guid requestId, IEnumerable<Guid> ids)
        {
        }

        void IDataProviderListener.UpdateHistoryItems(IEnumerable<INHistoryItem> items)
        {
        }

        void IDataProviderListener.UpdateCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {
        }

        public void UpdateCommandError(Guid requestId, Exception exception)
        {
        }

        public void NotifyInheritableAccessChanged(Guid objectId)
        {
        }
    }
}
