/*
 * Declares the requests a local store sends to a remote object store. Every method returns void,
 * so any result has to come back another way. The listener interface in this document declares
 * callbacks that pair with them by name, such as UpdateMetadata with LoadMetadata. Only
 * ConsumeLicense takes its listener as an argument.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    internal interface IRemoteObjectStorage
    {
        void LoadMetadata(long localVersion);
        void LoadObjects(IEnumerable<Guid> ids);
        void LoadChangesets(long first, long last);
        void SaveChanges(NChangesetData changesetData);
        void LoadPeople();

        void CreateFileBody(DFileBody fileBody);

        void LoadOrganisationUnits();

        void AddSearch(DSearchDefinition searchDefinition);

        void RemoveSearch(Guid searchDefinitionId);

        void LoadLicenceInformation();

        void GeometrySearch(DGeometrySearchDefinition searchDefinition);

        void ContentSearch(DSearchDefinition searchDefinition);

        void ConsumeLicense(int licenseType, IRemoteLicenseListener listener);

        void ReleaseLicense(int licenseType);

        void LoadSettings(Guid requiestId, bool showAll);

        void ChangeSettings(DSettingsChange change);
    }
}
