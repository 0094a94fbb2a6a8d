/*
 * Receives results and events from the remote side and extends the connection and notification
 * listeners. These cover metadata, objects, history, non-existent object ids, new changesets, save
 * completions, people and unit updates, errors, search results, settings, command results, custom
 * notifications and access changes.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.LocalStorage
{
    public interface IRemoteStorageListener : IRemoteConnectionListener, IRemoteNotificationListener
    {
        void UpdateMetadata(INMetadata metadata);
        void UpdateObjects(IEnumerable<INObject> objects);
        void UpdateHistoryItems(IEnumerable<INHistoryItem> historyItems);
        void UpdateNonExistentObjects(IReadOnlyCollection<Guid> ids);
        void AddChangesets(IReadOnlyList<INChangeset> newChangesets);
        void SaveCompleted(INChangeset changeset);
        void UpdatePeople(IReadOnlyList<INPerson> people);
        void UpdateOrganisationUnits(IReadOnlyList<INOrganisationUnit> organisationUnits);
        /// <summary>
        /// Only the latest change id arrives here, as a long of the same type as IRemoteStorage's
        /// lastKnownChange parameters.
        /// </summary>
        void NotifyOrganisationUnitChanged(long lastOrgUnitChangeId);
        void NotifyPersonChanged(long lastPersonChangeId);
        /// <summary>
        /// One overload ties the fault to a Guid, while the other reports the exception alone.
        /// </summary>
        void ErrorOccurred(Guid data, Exception fault);
        void ErrorOccurred(Exception exception);
        void UpdateSearchResult(INSearchResult searchResult);
        void UpdateGeometrySearchResult(INGeometrySearchResult searchResult);
        /// <summary>
        /// Remote settings come with a request id, while UpdateLocalSettings below has none.
        /// </summary>
        void UpdateSettings(Guid requestId, INSettings settings);
        void UpdateLocalSettings(INSettings settings);
        void SettingsSaveCompleted(Guid identity);

        void UpdateCommandResult(Guid requestId, byte[] data, ServerCommandResult result);
        void UpdateCommandError(Guid requestId, Exception exception);
        void NotifyCustomNotification(string name, byte[] data);
        void UpdateAccessChange(Guid objectId);
    }
}
