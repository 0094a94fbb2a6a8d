/*
 * Watches object updates from the data provider and publishes a LockStateChangedEventArgs through
 * the event aggregator when an object's lock changes in a way that involves the current person. It
 * remembers the last state info seen for each object id. The first update for an object only
 * records that state, and every later update is compared with the stored one. The current person
 * id comes from UpdatePerson. Every other listener callback has an empty body.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using System;
using System.Collections.Generic;
using IEventAggregator = Welletec.Pilot.SDK.IEventAggregator;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.ProjectionsRepository
{
    class LockNotificator : IDataProviderListener
    {
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Stays 0 until UpdatePerson supplies a non-null person. The comparisons below use
        /// whatever value it holds.
        /// </summary>
        private int _currentPersonId;
        /// <summary>
        /// Holds the last INStateInfo seen for each object id. Entries are added and overwritten
        /// but never removed.
        /// </summary>
        private readonly Dictionary<Guid, INStateInfo> _lockStates = new Dictionary<Guid, INStateInfo>();

        public LockNotificator(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public void UpdateObjects(IEnumerable<DataClasses.INObject> updated)
        {
            foreach (var item in updated)
            {
                INStateInfo status = null;
                // An object seen for the first time raises nothing, because there is no earlier
                // state to compare with.
                if (_lockStates.TryGetValue(item.Id, out status))
                {
                    RaiseLockStateChangedEvent(item.StateInfo, status);
                }
                // The new state is stored after the comparison, so the next update for this object
                // is compared with this one.
                _lockStates[item.Id] = item.StateInfo;
            }
        }

        private void RaiseLockStateChangedEvent(INStateInfo newLockInfo, INStateInfo oldLockInfo)
        {
            // Publishes when the state changed and the new state is LockAccepted by the current
            // person, or when a lock held by the current person has gone back to no lock. Example:
            // with the old state anything else and the new state LockAccepted with PersonId equal
            // to the current id, the event fires. Two identical LockAccepted states in a row fire
            // nothing.
            if ((oldLockInfo.State != newLockInfo.State && IsLockedByCurrentPerson(newLockInfo)) || IsUnlockedLockedByCurrentPerson(newLockInfo, oldLockInfo))
            {
                _eventAggregator.Publish(new LockStateChangedEventArgs());
            }
        }

        private bool IsUnlockedLockedByCurrentPerson(INStateInfo newLockInfo, INStateInfo oldLockInfo)
        {
            // Only the person on the old state is checked, so the event fires whatever person id
            // the unlocked new state carries.
            return oldLockInfo.PersonId == _currentPersonId && oldLockInfo.GetLockState() != LockState.None && newLockInfo.GetLockState() == LockState.None;
        }

        private bool IsLockedByCurrentPerson(INStateInfo newLockInfo)
        {
            return newLockInfo.PersonId == _currentPersonId && newLockInfo.State == ObjectState.LockAccepted;
        }

        public void UpdatePerson(INPerson person)
        {
            // A null person leaves the previously stored id in place.
            if (person != null)
                _currentPersonId = person.Id;
        }

        #region not used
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
        { }

        public void NotifyInheritableAccessChanged(Guid objectId)
        {
        }

        public void NotifyCustomNotification(string name, byte[] data)
        {
        }

        #endregion
    }

    public class LockStateChangedEventArgs : EventArgs
    {
    }
}
