/*
 * Adds transactions to an inner database. Four members, Change, DeleteNotifications,
 * SaveNotification and ChangeSettings, each open a transaction from the storage, call the inner
 * database and commit only after that call returns. Every other member forwards straight to the
 * inner database with no transaction. Dispose disposes only the inner database.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    class TransactionDatabase : IDisposableDatabase
    {
        /// <summary>
        /// Wrapped database; every member ends in a call to it.
        /// </summary>
        private readonly IDisposableDatabase _database;
        /// <summary>
        /// Source of the transactions opened around the four transactional members.
        /// </summary>
        private readonly ITransactionStorage _transactionStorage;

        public TransactionDatabase(IDisposableDatabase database, ITransactionStorage transactionStorage)
        {
            _database = database;
            _transactionStorage = transactionStorage;
        }

        public DatabaseChangeResult Change(DChangesetData changesetData, DPerson person)
        {
            // If the inner Change throws, Commit is skipped and the using block disposes the
            // transaction without committing it. The result is returned only after Commit
            // succeeds, so the caller never receives a result whose commit failed.
            using (var transaction = _transactionStorage.BeginTransaction())
            {
                var result = _database.Change(changesetData, person);
                transaction.Commit();
                return result;
            }
        }

        public List<DChangeset> GetChangesets(long first, long last)
        {
            return _database.GetChangesets(first, last);
        }

        public List<DObject> GetObjects(Guid[] ids, DPerson person)
        {
            return _database.GetObjects(ids, person);
        }

        public DMetadata GetMetadata(long version)
        {
            return _database.GetMetadata(version);
        }

        public DPerson Auth(string login, string password, ILdapAuth ldapAuth)
        {
            return _database.Auth(login, password, ldapAuth);
        }

        public DPerson WinAuth(string sid)
        {
            return _database.WinAuth(sid);
        }

        public DDatabaseInfo GetDatabaseInfo()
        {
            return _database.GetDatabaseInfo();
        }

        public List<DPerson> LoadPeople()
        {
            // The cast calls the IDatabase member explicitly, as in the other LoadPeople and
            // LoadOrganisationUnits forwards.
            return ((IDatabase)_database).LoadPeople();
        }

        public List<DPerson> LoadPeople(int[] ids)
        {
            return ((IDatabase)_database).LoadPeople(ids);
        }

        public List<DOrganisationUnit> LoadOrganisationUnits()
        {
            return ((IDatabase)_database).LoadOrganisationUnits();
        }

        public List<DOrganisationUnit> LoadOrganisationUnits(int[] ids)
        {
            return ((IDatabase)_database).LoadOrganisationUnits(ids);
        }

        public OrgUnitProvider GetOrgUnitProvider()
        {
            return _database.GetOrgUnitProvider();
        }

        public void AddSearch(DSearchDefinition searchDefinition, DPerson person, ISearchResponseChannel response)
        {
            _database.AddSearch(searchDefinition, person, response);
        }

        public void RemoveSearch(Guid searchDefinitionId)
        {
            _database.RemoveSearch(searchDefinitionId);
        }

        public void GeometrySearch(DGeometrySearchDefinition searchDefinition, int personId, IGeometrySearchResponse response)
        {
            _database.GeometrySearch(searchDefinition, personId, response);
        }

        public void ContentSearch(DSearchDefinition searchDefinition, DPerson person, ISearchResponseChannel responseChannel)
        {
            _database.ContentSearch(searchDefinition, person, responseChannel);
        }

        public IEnumerable<DNotificationChangeset> GetNotifications(int personId)
        {
            return _database.GetNotifications(personId);
        }

        /// <summary>
        /// Same pattern as Change: Commit follows the inner call, and an exception leaves the
        /// transaction disposed without Commit.
        /// </summary>
        public void DeleteNotifications(int personId)
        {
            using (var transaction = _transactionStorage.BeginTransaction())
            {
                _database.DeleteNotifications(personId);
                transaction.Commit();
            }
        }

        public void SaveNotification(int personId, DNotificationChangeset changeset)
        {
            using (var transaction = _transactionStorage.BeginTransaction())
            {
                _database.SaveNotification(personId, changeset);
                transaction.Commit();
            }
        }

        public DSettings GetSettings(DPerson person, bool loadAll)
        {
            return _database.GetSettings(person, loadAll);
        }

        /// <summary>
        /// Settings changes are committed in their own transaction, just like notification writes.
        /// </summary>
        public void ChangeSettings(DPerson person, DSettingsChange change)
        {
            using (var transaction = _transactionStorage.BeginTransaction())
            {
                _database.ChangeSettings(person, change);
                transaction.Commit();
            }
        }

        public void RefreshMetadata()
        {
            _database.RefreshMetadata();
        }

        public void RefreshPeople(IEnumerable<DPerson> people)
        {
            _database.RefreshPeople(people);
        }

        public void RefreshOrganisationUnits(IEnumerable<DOrganisationUnit> organisationUnits)
        {
            _database.RefreshOrganisationUnits(organisationUnits);
        }

        /// <summary>
        /// Forwarded without opening a transaction, unlike Change.
        /// </summary>
        public IEnumerable<DPerson> UpdatePerson(DPersonUpdateInfo updateInfo, DPerson person)
        {
            return _database.UpdatePerson(updateInfo, person);
        }

        public Tuple<DOrganisationUnit, List<DPerson>> UpdateOrganisationUnit(DOrganisationUnitUpdateInfo updateInfo, DPerson person)
        {
            return _database.UpdateOrganisationUnit(updateInfo, person);
        }

        /// <summary>
        /// The transaction storage is not disposed here.
        /// </summary>
        public void Dispose()
        {
            _database.Dispose();
        }
    }
}
