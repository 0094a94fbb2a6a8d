/*
 * Carries the writes an import makes into one database (people, organisation units, types,
 * objects, file chunks, archive files and user states) and the reads an import session needs back,
 * such as metadata, root objects, version and id.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    public interface IImporter : IDisposable
    {
        void UpsertPerson(DPerson person);
        void CreateOrganisationUnit(DOrganisationUnit organisationUnit);
        void UpsertType(MType type);
        void UpsertObject(DObject obj);
        void PutFileChunk(Guid id, byte[] buffer, long pos);
        void PutFileInArchive(DFileBody fileBody);
        DObject GetRootObject();
        DMetadata GetMetadata();
        long GetDatabaseVersion();
        Guid GetDatabaseId();
        DObject GetTasksRootObject();
        void UpdateState(IEnumerable<MUserState> states);
    }
}
