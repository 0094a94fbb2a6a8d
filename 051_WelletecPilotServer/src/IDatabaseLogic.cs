/*
 * Per-database business operations behind the server API. They cover authentication, reading
 * objects with access rights, applying changesets, history, access calculation and metadata
 * updates. They also cover organisation-structure and people changes, settings, counters, stored
 * notifications, rule-based change retrieval and file archive records. Most members are
 * asynchronous and take the acting INPerson, so each read or change is made for a specific person.
 * Instances come from IDatabaseLogicFactory.Create for a given IDatabase.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.ActionsLogger;
using Welletec.Pilot.Server.Core;
using DChangeset = Welletec.Pilot.DataClasses.DChangeset;
using DDatabaseInfo = Welletec.Pilot.DataClasses.DDatabaseInfo;

namespace Welletec.Pilot.Server
{
    public interface IDatabaseLogic
    {
        /// <summary>
        /// Receives the LDAP and Windows authenticators, the security context, the client endpoint
        /// and the allowed authentication mode, and returns the signed-in INPerson.
        /// </summary>
        Task<INPerson> AuthAsync(string login, string password, ILdapAuth ldapAuth, IWindowsAuth winAuth, ISecurityContext securityContext,
            System.Net.IPEndPoint endpoint, AuthenticationMode availableAuthenticationMode);
        Task<DObject> GetObjectAsync(Guid id, INPerson person);
        Task<List<DObject>> GetObjectsAsync(Guid[] ids, INPerson person);
        /// <summary>
        /// Each tuple pairs an object with the person's access level on it and the list of its
        /// enabled child type ids.
        /// </summary>
        Task<List<(DObject, AccessLevel, List<int> EnabledChildTypes)>> GetObjectsWithAccessRightsAsync(Guid[] ids, INPerson person);
        /// <summary>
        /// Applies a changeset for a person; the caller's address string is passed along, and the
        /// answer wraps a DatabaseChangeResult.
        /// </summary>
        Task<DatabaseAnswer<DatabaseChangeResult>> ChangeAsync(DChangesetData changesetData, INPerson person, string address);
        Task<IReadOnlyList<DChangeset>> GetChangesetsAsync(long first, long last);
        Task<IEnumerable<DHistoryItem>> GetHistoryItemsAsync(Guid[] ids);
        Task<IEnumerable<AccessRecord>> LoadAccessRecordsAsync(Guid objectId, INPerson person, bool ignoreSecretInfo = false);
        Task<AccessLevel> CalcAccessAsync(Guid objectId, INPerson person, IAccessSubject subject, AccessFlags flags);
        Task<IReadOnlyCollection<int>> GetSubscribersAsync(Guid objId);
        Task<long> UpdateMetadataAsync(string adminIpAddress, string adminLogin, DMetadata metadata, IAdminActionLogger adminActionLogger, long expectedVersion = 0);
        Task<DDatabaseInfo> GetDatabaseInfoAsync();
        /// <summary>
        /// Organisation-structure changes come in admin and user variants. Admin variants identify
        /// the actor by login string and log through IAdminActionLogger. User variants identify the
        /// actor by INPerson and log through IUserActionLogger.
        /// </summary>
        Task<DOrgStructureChangeResult> ChangeOrganisationUnitsByServerAdminAsync(DOrganisationUnitChangeset changeset, string adminIpAddress, string adminLogin, IAdminActionLogger adminActionLogger);
        Task<DOrgStructureChangeResult> ChangeOrganisationUnitsByUserAsync(DOrganisationUnitChangeset changeset, string ipAddress, INPerson changedByPerson, IUserActionLogger userActionLogger);
        Task<DOrgStructureChangeResult> ChangePeopleByServerAdminAsync(DPersonChangeset changeset, string adminIpAddress, string adminLogin, IAdminActionLogger adminActionLogger);
        Task<DOrgStructureChangeResult> ChangePeopleByUserAsync(DPersonChangeset changeset, string ipAddress, INPerson changedByPerson, IUserActionLogger userActionLogger);
        Task<DPersonChangeset> SyncPeopleAsync(Func<INPerson, bool> shouldSync);
        List<DPerson> GetPeople(long lastKnownChange);
        List<DOrganisationUnit> GetOrganisationUnits(long lastKnownChange);
        Task<DSettings> GetPersonalSettingsAsync(INPerson person, string settingKey = null);
        Task<DSettings> GetCommonSettingsAsync(INPerson person);
        Task ChangeSettingsAsync(INPerson person, DSettingsChange change);
        Task<IEnumerable<DCounter>> GetCountersAsync();
        Task UpdateCounterAsync(DCounter counter);
        Task DeleteCounterAsync(string counterName);

        Task SaveNotificationAsync(int personId, DNotificationChangeset notification);
        Task DeleteNotificationsAsync(int personId);
        Task<IReadOnlyList<DNotificationChangeset>> GetNotificationsAsync(int personId);

        /// <summary>
        /// Rule operations: create rules, fetch changesets per rule id (one overload caps them with
        /// changesetsLimit), then accept a change by change and rule id.
        /// </summary>
        Task CreateRulesAsync(DRule[] rules);
        Task<List<(Guid ruleId, DChangesetData[] changeset)>> GetChangesetsByRulesAsync(Guid[] rules);
        Task<List<(Guid ruleId, DChangesetData[] changeset)>> GetChangesetsByRulesAsync(Guid[] rules, int changesetsLimit);
        Task AcceptChangeAsync(Guid changeId, Guid ruleId);

        /// <summary>
        /// File archive records: list them, update name, date and writable flag, and read capacity
        /// as a long per archive Guid.
        /// </summary>
        Task<List<DFileArchiveRecordData>> GetFileArchivesInfoAsync();
        Task UpdateFileArchiveRecordAsync(Guid id, string newName, DateTime date, bool newIsWritable);
        Task<Dictionary<Guid, long>> FileArchiveCapacityAsync();
    }
}
