/*
 * Declares the blocking form of the session calls, member for member with IServerAsyncApi: each
 * method has the same parameters as its counterpart and returns the task's result type directly,
 * or void where the task has no result. A member added to one interface needs its twin in the
 * other to keep the pairing.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// The synchronous form of IServerAsyncApi, as the server serves it (method X runs XAsync).
    /// </summary>
    public interface IServerApi
    {
        DDatabaseInfo OpenDatabase();
        DDatabaseInfo GetDatabase(string database);
        DDatabaseInfo GetDatabaseInfo();
        DMetadata GetMetadata(long localVersion);
        /// <summary>
        /// key defaults to null, so callers may leave it out; the async form has the same default.
        /// </summary>
        DSettings GetPersonalSettings(string key = null);
        DSettings GetCommonSettings();
        void ChangeSettings(DSettingsChange change);
        List<DObject> GetObjects(Guid[] ids);
        List<ValueTuple<DObject, AccessLevel, List<int>>> GetObjectsWithRights(Guid[] ids);
        List<DChangeset> GetChangesets(long first, long last);
        DChangeset Change(DChangesetData changesetData);
        /// <summary>
        /// Despite its name this member is synchronous and returns nothing, unlike Change above,
        /// which hands back the resulting DChangeset; its task form in IServerAsyncApi is
        /// ChangeAsyncAsync.
        /// </summary>
        void ChangeAsync(DChangesetData changesetData);
        List<DPerson> LoadPeople();
        List<DPerson> LoadPeople(long lastKnownChange);
        List<DPerson> LoadPeopleByIds(int[] ids);
        List<DOrganisationUnit> LoadOrganisationUnits();
        List<DOrganisationUnit> LoadOrganisationUnits(long lastKnownChange);
        List<DOrganisationUnit> LoadOrganisationUnitsByIds(int[] ids);
        void AddSearch(DSearchDefinition searchDefinition);
        void RemoveSearch(Guid searchDefinitionId);
        void UpdatePerson(DPersonUpdateInfo updateInfo);
        void UpdateOrganisationUnit(DOrganisationUnitUpdateInfo updateInfo);
        IEnumerable<DHistoryItem> GetHistoryItems(Guid[] ids);
        void InvokeCommand(string commandName, Guid requestId, byte[] data);
        void SubscribeCustomNotification(string name);
        void UnsubscribeCustomNotification(string name);
        void SendCustomNotification(string name, byte[] data);
        IEnumerable<AccessRecord> LoadAccessRecords(Guid objectId);
        List<IEnumerable<AccessRecord>> LoadAccessRecordsBatch(Guid[] objectIds);
        /// <summary>
        /// flags defaults to AccessFlags.None here and in CalcAccessByUnit, matching the async
        /// forms.
        /// </summary>
        AccessLevel CalcAccessByPerson(Guid objectId, int personId, AccessFlags flags = AccessFlags.None);
        AccessLevel CalcAccessByUnit(Guid objectId, int unitId, AccessFlags flags = AccessFlags.None);
        List<int> GetSubscribers(Guid objId);
    }
}
