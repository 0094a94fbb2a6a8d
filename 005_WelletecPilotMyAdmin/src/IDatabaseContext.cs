using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// One database opened by the administrator (IServerAdministration.OpenDatabase): its metadata,
    /// people, counters and organisation units, its search services, and the server APIs the views
    /// call for it.
    /// </summary>
    public interface IDatabaseContext
    {
        string Name { get; }

        string DatabaseName { get; }

        IServerAdminAsyncApi ServerAdminAsyncApi { get; }

        IAuthenticationAsyncApi AuthApi { get; }

        DMetadata GetMetadata();

        void UpdateType(MType type);

        IReadOnlyDictionary<int, DPerson> LoadPeople();

        INOrganisationUnit GetOrganisationUnit(int id);

        IEnumerable<DCounter> GetCounters();

        void UpdateCounter(DCounter counter);

        Task<IdpImportMappings> GetIdpImportMappingsAsync();

        /// <summary>The draft search service's version; empty when it does not answer.</summary>
        string DraftSearchConnect();

        void DraftSearchUpdateResults();

        void AttrSearchRebuildIndex();

        /// <summary>
        /// The database's file archives.
        /// </summary>
        IEnumerable<DFileArchiveRecordData> GetFileArchivesInfo();

        /// <summary>
        /// Adds a file archive to the database: its id.
        /// </summary>
        Guid AddFileArchiveToDatabase(string faName, FileArchiveRecord faRecord);

        /// <summary>
        /// Makes the archive the one new files are written to.
        /// </summary>
        void SetFileArchiveAsWritable(Guid faId);

        /// <summary>
        /// Starts moving the files of one archive to another on the server.
        /// </summary>
        void StartFileArchiveMigration(Guid faFrom, Guid faTo, DateTime from, DateTime to, bool all, bool actual, string extMask);
    }
}
