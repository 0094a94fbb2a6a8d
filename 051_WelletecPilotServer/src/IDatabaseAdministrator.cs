/*
 * Declares the administrative operations on a database: people and their import, organisation
 * units and their moves, metadata and its version, database identity and removal, search
 * connections and named counters. It is disposable. DatabaseAdministratorThread implements it by
 * forwarding each member to an inner instance on one worker thread.
 */
using System.Collections.Generic;
using System;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    public interface IDatabaseAdministrator : IDisposable
    {
        List<DPerson> LoadPeople();

        DPerson ImportAdPerson(string sid, string domainName);

        DPerson ImportLdapPerson(string ldapLogin);

        List<DPerson> SyncPeople(IEnumerable<DPerson> personsForSync);

        List<DOrganisationUnit> LoadOrganisationUnits();

        DOrganisationUnit GetOrganisationUnit(int id);

        DPerson CreatePerson(DPerson person, string encryptedPassword);

        /// <summary>
        /// Several editing members return a pair, with a list of organisation units first and a
        /// list of people second.
        /// </summary>
        Tuple<List<DOrganisationUnit>, List<DPerson>> UpdatePerson(DPerson person, string password);

        Tuple<List<DOrganisationUnit>, List<DPerson>> ChangeOrganisationUnit(DOrganisationUnitChangesetData changes);
        
        Tuple<List<DOrganisationUnit>, List<DPerson>> MoveOrganisationUnits(IEnumerable<int> orgUnitsToMove, int newParent);

        Tuple<List<DOrganisationUnit>, List<DPerson>> SetPeopleOnPosition(DPersonOnPositionData data);

        long GetDatabaseVersion();

        DMetadata GetMetadata(long localVersion);

        long UpdateMetadata(DMetadata metadata);

        Guid GetDatabaseId();

        string DraftSearchConnect();

        string TextSearchConnect();

        void DraftSearchDisconnect();

        void RemoveDatabase();

        IEnumerable<string> GetCounterNames();

        IEnumerable<DCounter> GetCounters();

        DCounter GetCounter(string name);

        void UpdateCounter(DCounter value);

        void DeleteCounter(string name);
    }
}
