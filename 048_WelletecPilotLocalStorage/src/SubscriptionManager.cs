/*
 * Tracks which users are subscribed to each object, so an object's subscriber set can include the
 * subscribers of its context objects. As an IDataProviderListener it records each updated object's
 * Subscribers under that object's id. GetSubscribers merges an object's own subscribers with those
 * recorded for every id in its Context. All other listener notifications are accepted and ignored.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    public class SubscriptionManager: ISubscriptionManager, IDataProviderListener
    {
        /// <summary>
        /// Maps an object id to the subscriber ids last seen for that object. ConcurrentDictionary
        /// lets updates and lookups come from different threads without a separate lock.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, IReadOnlyCollection<int>> _subscriptions = new ConcurrentDictionary<Guid, IReadOnlyCollection<int>>();

        public IReadOnlyCollection<int> GetSubscribers(INObject obj)
        {
            // A HashSet counts once an id that is subscribed both directly and through a context.
            // Example: own subscribers {1,2} plus a context entry {2,5} give {1,2,5}.
            var subscribers = new HashSet<int>(obj.Subscribers);
            foreach (var contextId in obj.Context)
            {
                IReadOnlyCollection<int> contextSubscribers;
                // Context ids never seen in an update add nothing instead of failing.
                if (_subscriptions.TryGetValue(contextId, out contextSubscribers))
                    subscribers.UnionWith(contextSubscribers);

            }
            return subscribers;
        }

        void IDataProviderListener.UpdateObjects(IEnumerable<INObject> updated)
        {
            foreach (var obj in updated)
            {
                // The indexer overwrites any earlier entry for this id, so a later update with
                // fewer subscribers drops the ones no longer listed.
                _subscriptions[obj.Id] = obj.Subscribers;
            }
        }

        /// <summary>
        /// This method and the rest below are empty on purpose. Person, metadata, search, change,
        /// progress, settings and notification events have no effect on subscriptions.
        /// </summary>
        void IDataProviderListener.UpdatePerson(INPerson person)
        {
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

        void IDataProviderListener.NotifySyncStateChanged(IEnumerable<Guid> ids)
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

        void IDataProviderListener.UpdateCommandResult(Guid requestId, byte[] data, Server.Api.Contracts.ServerCommandResult result)
        {
        }

        void IDataProviderListener.UpdateCommandError(Guid requestId, Exception exception)
        {
        }

        void IDataProviderListener.NotifyInheritableAccessChanged(Guid objectId)
        {
        }

        void IDataProviderListener.NotifyCustomNotification(string name, byte[] data)
        {
        }
    }
}
