/*
 * Declares the task-based calls of one client session: every member returns a Task or Task<T>, and
 * IServerApi repeats the same list with blocking signatures whose names drop the Async suffix.
 * Reads of database info and metadata, object and changeset loads, people and unit loads,
 * searches, settings, access checks and custom notifications all pass through this single
 * contract. Overloads differ only by their extra parameter, such as lastKnownChange. A new member
 * here needs a twin in IServerApi so the sync form can still map X to XAsync.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// The main document API of one client session: database and metadata, objects and
    /// changesets, people and org units, searches, settings, access records and custom
    /// notifications. Results of changes and searches also come back through IServerCallback.
    /// The sync "IServerApi" is served over this interface.
    /// </summary>
    public interface IServerAsyncApi
    {
        Task<DDatabaseInfo> OpenDatabaseAsync();
        Task<DDatabaseInfo> GetDatabaseAsync(string database);
        Task<DDatabaseInfo> GetDatabaseInfoAsync();
        Task<DMetadata> GetMetadataAsync(long localVersion);
        /// <summary>
        /// key is optional and defaults to null, the same default as GetPersonalSettings.
        /// </summary>
        Task<DSettings> GetPersonalSettingsAsync(string key = null);
        Task<DSettings> GetCommonSettingsAsync();
        Task ChangeSettingsAsync(DSettingsChange change);
        Task<List<DObject>> GetObjectsAsync(Guid[] ids);
        Task<List<ValueTuple<DObject, AccessLevel, List<int>>>> GetObjectsWithRightsAsync(Guid[] ids);
        Task<List<DChangeset>> GetChangesetsAsync(long first, long last);
        /// <summary>
        /// Task form of Change: the returned task's result is the DChangeset that Change returns
        /// synchronously.
        /// </summary>
        Task<DChangeset> ChangeAsync(DChangesetData changesetData);
        /// <summary>
        /// The double suffix exists because ChangeAsync already names the task form of Change; this
        /// is the task form of IServerApi.ChangeAsync, which returns nothing.
        /// </summary>
        Task ChangeAsyncAsync(DChangesetData changesetData);
        Task<List<DPerson>> LoadPeopleAsync();
        /// <summary>
        /// Same result type as the parameterless overload, with lastKnownChange as the only extra
        /// input; LoadOrganisationUnitsAsync follows the same pattern.
        /// </summary>
        Task<List<DPerson>> LoadPeopleAsync(long lastKnownChange);
        Task<List<DPerson>> LoadPeopleByIdsAsync(int[] ids);
        Task<List<DOrganisationUnit>> LoadOrganisationUnitsAsync();
        Task<List<DOrganisationUnit>> LoadOrganisationUnitsAsync(long lastKnownChange);
        Task<List<DOrganisationUnit>> LoadOrganisationUnitsByIdsAsync(int[] ids);
        Task AddSearchAsync(DSearchDefinition searchDefinition);
        Task RemoveSearchAsync(Guid searchDefinitionId);
        Task UpdatePersonAsync(DPersonUpdateInfo updateInfo);
        Task UpdateOrganisationUnitAsync(DOrganisationUnitUpdateInfo updateInfo);
        Task<IEnumerable<DHistoryItem>> GetHistoryItemsAsync(Guid[] ids);
        Task InvokeCommandAsync(string commandName, Guid requestId, byte[] data);
        Task SubscribeCustomNotificationAsync(string name);
        Task UnsubscribeCustomNotificationAsync(string name);
        Task SendCustomNotificationAsync(string name, byte[] data);
        Task<IEnumerable<AccessRecord>> LoadAccessRecordsAsync(Guid objectId);
        Task<List<IEnumerable<AccessRecord>>> LoadAccessRecordsBatchAsync(Guid[] objectIds);
        /// <summary>
        /// flags defaults to AccessFlags.None; CalcAccessByUnitAsync takes the same default.
        /// </summary>
        Task<AccessLevel> CalcAccessByPersonAsync(Guid objectId, int personId, AccessFlags flags = AccessFlags.None);
        Task<AccessLevel> CalcAccessByUnitAsync(Guid objectId, int unitId, AccessFlags flags = AccessFlags.None);
        Task<List<int>> GetSubscribersAsync(Guid objId);
    }
}
