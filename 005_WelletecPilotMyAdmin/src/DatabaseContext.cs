/*
 * Wraps the server admin API for one named database, so callers get plain results instead of
 * tasks. Nearly every member passes the database name along with its call and blocks through the
 * Wait helpers, which run the call on the thread pool. Lookups fetch whole lists on each call and
 * pick from them in memory, so nothing is cached between calls. The two draft search members
 * always throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// A database opened by the administrator (ServerAdministrator.OpenDatabase): each call is the
    /// server admin API's call of that name for this database, waited for. The metadata is read
    /// whole and written back whole, as the server keeps it.
    /// </summary>
    public class DatabaseContext : IDatabaseContext
    {
        private readonly IServerAdminAsyncApi _serverAdminApi;
        private readonly IAuthenticationAsyncApi _authApi;
        private readonly string _databaseName;

        public DatabaseContext(string databaseName, IServerAdminAsyncApi serverAdminApi, IAuthenticationAsyncApi authApi)
        {
            // A null name or null admin API fails here at once; the authentication API is not
            // checked and may be null.
            if (databaseName == null)
                throw new ArgumentNullException(nameof(databaseName));
            if (serverAdminApi == null)
                throw new ArgumentNullException(nameof(serverAdminApi));

            _databaseName = databaseName;
            _serverAdminApi = serverAdminApi;
            _authApi = authApi;
        }

        /// <summary>
        /// Name and DatabaseName both return the name given to the constructor.
        /// </summary>
        public string Name
        {
            get { return _databaseName; }
        }

        public string DatabaseName
        {
            get { return _databaseName; }
        }

        public IServerAdminAsyncApi ServerAdminAsyncApi
        {
            get { return _serverAdminApi; }
        }

        public IAuthenticationAsyncApi AuthApi
        {
            get { return _authApi; }
        }

        public DMetadata GetMetadata()
        {
            return Wait(() => _serverAdminApi.GetMetadataAsync(_databaseName, 0));
        }

        public void UpdateType(MType type)
        {
            var metadata = GetMetadata();
            // Types are matched by Id: a known Id replaces the old type at its position, and an
            // unknown Id is appended at the end.
            var index = metadata.Types.FindIndex(x => x.Id == type.Id);
            if (index < 0)
                metadata.Types.Add(type);
            else
                metadata.Types[index] = type;
            Wait(() => _serverAdminApi.UpdateMetadataAsync(_databaseName, metadata));
        }

        public IReadOnlyDictionary<int, DPerson> LoadPeople()
        {
            // ToDictionary keys people by Id and throws ArgumentException if the server lists two
            // people with the same Id.
            return Wait(() => _serverAdminApi.LoadPeopleAsync(_databaseName)).ToDictionary(x => x.Id);
        }

        public INOrganisationUnit GetOrganisationUnit(int id)
        {
            // All organisation units are loaded for each lookup; an Id that is not among them
            // gives null.
            return Wait(() => _serverAdminApi.LoadOrganisationUnitsAsync(_databaseName)).FirstOrDefault(x => x.Id == id);
        }

        public IEnumerable<DCounter> GetCounters()
        {
            return Wait(() => _serverAdminApi.GetCountersAsync(_databaseName));
        }

        public void UpdateCounter(DCounter counter)
        {
            Wait(() => _serverAdminApi.UpdateCounterAsync(_databaseName, counter));
        }

        /// <summary>
        /// Unlike the other calls, this one takes no database name and hands back the task without
        /// waiting.
        /// </summary>
        public Task<IdpImportMappings> GetIdpImportMappingsAsync()
        {
            return _serverAdminApi.GetIdpImportMappingsAsync();
        }

        public string DraftSearchConnect()
        {
            throw new NotSupportedException("The server's admin API has no draft search call");
        }

        public void DraftSearchUpdateResults()
        {
            throw new NotSupportedException("The server's admin API has no draft search call");
        }

        public void AttrSearchRebuildIndex()
        {
            Wait(() => _serverAdminApi.AttrSearchRebuildIndexAsync(_databaseName));
        }

        public IEnumerable<DFileArchiveRecordData> GetFileArchivesInfo()
        {
            return Wait(() => _serverAdminApi.GetFileArchivesInfoAsync(_databaseName));
        }

        public Guid AddFileArchiveToDatabase(string faName, FileArchiveRecord faRecord)
        {
            return Wait(() => _serverAdminApi.AddFileArchiveToDatabase2Async(_databaseName, faName, faRecord));
        }

        public void SetFileArchiveAsWritable(Guid faId)
        {
            Wait(() => _serverAdminApi.SetFileArchiveAsWritableAsync(_databaseName, faId));
        }

        public void StartFileArchiveMigration(Guid faFrom, Guid faTo, DateTime from, DateTime to, bool all, bool actual, string extMask)
        {
            Wait(() => _serverAdminApi.StartFileArchiveMigrationAsync(_databaseName, faFrom, faTo, from, to, all, actual, extMask));
        }

        // As ServerAdministrator: waited for off the caller's thread.
        private static T Wait<T>(Func<Task<T>> call)
        {
            // GetAwaiter().GetResult() rethrows the call's own exception instead of an
            // AggregateException, so callers see the server's error directly.
            return Task.Run(call).GetAwaiter().GetResult();
        }

        private static void Wait(Func<Task> call)
        {
            Task.Run(call).GetAwaiter().GetResult();
        }
    }
}
