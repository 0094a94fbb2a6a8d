/*
 * Declares the callbacks through which the remote store reports back. It extends
 * IRemoteConnectionListener, which supplies the Connected callback. Results arrive as whole
 * collections or single result objects. SaveCompleted, SettingsSaveCompleted, UpdateSettings and
 * one ErrorOccurred overload carry a Guid alongside their data, while the other ErrorOccurred
 * overload reports a failure with no Guid.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.LocalStorage
{
    public interface IRemoteObjectStorageListener : IRemoteConnectionListener
    {
        void UpdateMetadata(NMetadata metadata);

        void UpdateObjects(IEnumerable<NObject> objects);

        void UpdateNonExistentObjects(IEnumerable<Guid> ids);

        void AddChangesets(IEnumerable<NChangeset> newChangesets);

        void SaveCompleted(Guid identity);

        void UpdatePeople(IEnumerable<NPerson> people);

        void UpdateOrganisationUnits(IEnumerable<NOrganisationUnit> organisationUnits);

        void ErrorOccurred(Guid data, Exception fault);

        void ErrorOccurred(Exception exception);

        void UpdateSearchResult(NSearchResult searchResult);

        void UpdateGeometrySearchResult(NGeometrySearchResult searchResult);

        void UpdateNotifications(IEnumerable<NNotification> notifications);

        void UpdateSettings(Guid requestId, NSettings settings);

        void SettingsSaveCompleted(Guid identity);
    }
}
