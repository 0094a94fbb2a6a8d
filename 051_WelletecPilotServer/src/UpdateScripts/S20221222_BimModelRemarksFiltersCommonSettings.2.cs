/*
 * Migrates metadata for the BIM model issue and remark types. It makes sure a "deleted" user state
 * exists and, on the issue state machine, lets every state move to it, with a restore transition
 * back to a fixed none state. It also gives the remark type its own state attribute and state
 * machine when that type has none. If either change was made, the metadata version is bumped and
 * saved, and an annotation filter setting is written for each position unit. Then, only if the
 * remark attribute was added, remark objects with no state get the none state. The Cyrillic helper
 * field must be set before any helper method runs, because every helper reads it to choose Russian
 * or English titles.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Utils;
using Welletec.Pilot.DataClasses.Configuration;
using System.Threading;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20221222_BimModelRemarksFiltersCommonSettings : DatabaseUpdateScript
    {
        #region Constants

        private const string BIM_ISSUE_TYPE_NAME = "bim_modelIssue";

        private const string BIM_REMARK_TYPE_NAME = "bim_modelRemark";

        private const string STATE_ATTRIBUTE_NAME = "state";

        private const string ACCEPTED_STATE_NAME = "accepted";

        private const string REJECTED_STATE_NAME = "declined";

        private const string DELETED_STATE_NAME = "deleted";

        /// <summary>
        /// Settings key under which the filter text is stored for each position unit.
        /// </summary>
        private const string BIM_ANNOTATIONS_FILTER_SETTINGS_KEY = "AnnotationBIMFilter-5324FF95-2778-41A0-8B82-B9F67FBAD41C";

        private const string BIM_ISSUE_STATE_MACHINE_TITLE = "BIM Model Issue";

        private const string BIM_REMARK_STATE_MACHINE_TITLE = "BIM Model Remark";

        #endregion

        #region Private fields

        /// <summary>
        /// Set from the loaded metadata at the start of UpdateMainAsync and read by the transition,
        /// attribute and state builders to pick display titles.
        /// </summary>
        private CyrillicHelper _cyrillicHelper;
        #endregion

        #region DatabaseUpdateScript members

        public override int PragmaToVersion => 20221222;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            IConnectionPool pool = connection.AsConnectionPool();

            using (var metaSelector = new MetadataSelector(pool))
            using (var metaUpdater = new MetadataUpdater(connection))
            using(var settingSelector = new SettingsSelector(pool))
            using (var orgUnitSelectorFinder = new OrganizationUnitFinder(pool))
            using (var settingAllSelector = new SettingsAllKeysSelector(pool))
            using (var settingsUpdater = new SettingsUpdater(connection))
            {
                var metadata = await metaSelector.SelectAsync();
                // This must come before the two update calls, because GetActualDeletedStateId and
                // the transition builders dereference the helper.
                _cyrillicHelper = new CyrillicHelper(metadata);

                // The out map is assigned even when this returns false, holding at least the
                // deleted state id, so the remark step and the object update below can rely on it.
                bool issueStateAttrUpdated = UpdatedBimModelIssueStateAttr(metadata, out var statesIdsMap);
                bool remarkStateAttrUpdated = UpdatedBimModelRemarkStateAttr(metadata, statesIdsMap);

                if (issueStateAttrUpdated || remarkStateAttrUpdated)
                {
                    // The version is raised before saving so the stored metadata is seen as a
                    // newer revision.
                    metadata.Version++;
                    await metaUpdater.UpdateAsync(metadata);

                    SetBimAnnotationsFilters(settingAllSelector, settingSelector, settingsUpdater, orgUnitSelectorFinder, metadata, statesIdsMap);
                }

                // This runs after the metadata is saved, and only when the remark state attribute
                // was newly added; existing remark objects then lack a value for it.
                if (remarkStateAttrUpdated) 
                    SetNoneStateForAllBimModelRemarks(connection, metadata, statesIdsMap.NoneStateId);
            }
        }

        #endregion

        #region Private methods

        private bool UpdatedBimModelIssueStateAttr(DMetadata metadata, out BimModelIssueStatesIdsMap statesIdsMap)
        {
            // This is resolved before any type check, so a new deleted state may be added to the
            // metadata even when the issue type turns out to be missing.
            var deletedStateId = GetActualDeletedStateId(metadata);
            statesIdsMap = new BimModelIssueStatesIdsMap(Guid.Empty, Guid.Empty, deletedStateId);

            var issueType = metadata.Types.FirstOrDefault(x => x.Name == BIM_ISSUE_TYPE_NAME);
            if (issueType == null)
                return false;

            var stateAttr = issueType.Attributes.FirstOrDefault(x => x.Name == STATE_ATTRIBUTE_NAME);
            if (stateAttr == null)
                return false;

            var stateMachine = GetStateMachine(metadata, stateAttr);
            if (stateMachine == null)
                return false;

            

            var acceptedStateId = Guid.Empty;
            var rejectedStateId = Guid.Empty;
            // The accepted and declined ids are found among the states the machine already has
            // transitions from, matching names case-insensitively and skipping deleted states. If
            // more than one state matches, the last one enumerated wins, and a missing state
            // leaves Guid.Empty.
            foreach (var stateKey in stateMachine.StateTransitions.Keys)
            {
                var userState = metadata.UserStates.FirstOrDefault(x => x.Id == stateKey && !x.IsDeleted);
                if (userState != null && userState.Name.Equals(ACCEPTED_STATE_NAME, StringComparison.InvariantCultureIgnoreCase))
                    acceptedStateId = userState.Id;

                if (userState != null && userState.Name.Equals(REJECTED_STATE_NAME, StringComparison.InvariantCultureIgnoreCase))
                    rejectedStateId = userState.Id;
            }

            statesIdsMap = new BimModelIssueStatesIdsMap(acceptedStateId, rejectedStateId, deletedStateId);

            // The map must be complete first, because the restore transition targets its
            // NoneStateId.
            AddToDeletedAndRestoreTransitions(stateMachine, statesIdsMap);

            stateMachine.Title = BIM_ISSUE_STATE_MACHINE_TITLE;

            return true;
        }

        /// <summary>
        /// Returns true only when the remark type exists and has no state attribute yet. An
        /// existing attribute is left untouched and counts as no change.
        /// </summary>
        private bool UpdatedBimModelRemarkStateAttr(DMetadata metadata, BimModelIssueStatesIdsMap statesIdsMap)
        {
            var remarkType = metadata.Types.FirstOrDefault(x => x.Name == BIM_REMARK_TYPE_NAME);
            if (remarkType == null)
                return false;

            var stateAttr = remarkType.Attributes.FirstOrDefault(x => x.Name == STATE_ATTRIBUTE_NAME);
            if (stateAttr != null)
                return false;

            var newStateMachine = new MUserStateMachine()
            {
                Id = Guid.NewGuid(),
                Title = BIM_REMARK_STATE_MACHINE_TITLE
            };

            // The new machine has just two states: none can go to deleted, and deleted can be
            // restored to none.
            newStateMachine.StateTransitions[statesIdsMap.NoneStateId] = new[] { GetToDeletedStateTransition(statesIdsMap.DeletedStateId) };
            newStateMachine.StateTransitions[statesIdsMap.DeletedStateId] = new[] { GetRestoreStateTransition(statesIdsMap.NoneStateId) };

            metadata.StateMachines.Add(newStateMachine);

            // The attribute configuration points at the new machine and auto-fills the state named
            // "none" when an object is opened.
            var stateAttrConfig = 
$@"<UserStateRootNode StateMachineId=""{newStateMachine.Id}"">
  <Configuration AutoFill=""OnOpen"" AutoFillStateName=""none"" />
</UserStateRootNode>";

            stateAttr = new MAttribute
            {
                Title = _cyrillicHelper.IsCyrillic? "Состояние" : "State",
                Name = STATE_ATTRIBUTE_NAME,
                Type = MAttrType.attrState,
                Configuration = stateAttrConfig,
                IsService = true,
            };
            remarkType.Attributes.Add(stateAttr);

            return true;
        }

        /// <summary>
        /// Returns null when the attribute has no configuration, when no machine id can be read
        /// from it, or when no machine with that id exists. XElement.Parse throws on configuration
        /// that is not well-formed XML.
        /// </summary>
        private MUserStateMachine GetStateMachine(DMetadata metadata, MAttribute stateAttr)
        {
            var stateMachineId = !string.IsNullOrEmpty(stateAttr.Configuration)
                                 ? UserStateConfiguration.GetStateMachineId(XElement.Parse(stateAttr.Configuration))
                                 : Guid.Empty;

            if (stateMachineId == Guid.Empty)
                return null;

            return metadata.StateMachines.FirstOrDefault(x => x.Id == stateMachineId);
        }

        /// <summary>
        /// Appends a delete transition to every existing state and makes deleted lead only to
        /// restore. For example, A→[B] and B→[] become A→[B, Delete], B→[Delete] and
        /// Deleted→[Restore].
        /// </summary>
        private void AddToDeletedAndRestoreTransitions(MUserStateMachine stateMachine, BimModelIssueStatesIdsMap statesIdsMap)
        {
            var deletedStateTransition = GetToDeletedStateTransition(statesIdsMap.DeletedStateId);
            var noneStateTransition = GetRestoreStateTransition(statesIdsMap.NoneStateId);

            // The loop iterates over a ToList copy so it can assign back into StateTransitions. A
            // null or empty transition list becomes just the delete transition.
            foreach (var transition in stateMachine.StateTransitions.ToList())
            {
                stateMachine.StateTransitions[transition.Key] = transition.Value?.Any() == true
                                                                ? transition.Value.Union(new[] { deletedStateTransition }).ToArray()
                                                                : new[] { deletedStateTransition };
            }

            // This is assigned after the loop, so if deleted was already a key, its delete
            // transition from the loop is replaced by the single restore transition.
            stateMachine.StateTransitions[deletedStateTransition.StateTo] = new[] { noneStateTransition };
        }

        private MTransition GetToDeletedStateTransition(Guid deletedStateId)
        {
            var deletedTransition = new MTransition();
            deletedTransition.StateTo = deletedStateId;
            deletedTransition.AvailableForPositionsSource = new[] { "&initiator" };
            deletedTransition.DisplayName = _cyrillicHelper.IsCyrillic? "Удалить" : "Delete";

            return deletedTransition;
        }

        /// <summary>
        /// This has the same shape as GetToDeletedStateTransition and differs only in the target
        /// state and the display name.
        /// </summary>
        private MTransition GetRestoreStateTransition(Guid noneStateId)
        {
            var deletedTransition = new MTransition();
            deletedTransition.StateTo = noneStateId;
            deletedTransition.AvailableForPositionsSource = new[] { "&initiator" };
            deletedTransition.DisplayName = _cyrillicHelper.IsCyrillic ? "Восстановить" : "Restore";

            return deletedTransition;
        }

        /// <summary>
        /// Scans every object through the old paged selector and keeps only those of the remark
        /// type. It gives the none state to any object whose state is absent or null, saving each
        /// one with a blocking wait on the update.
        /// </summary>
        private void SetNoneStateForAllBimModelRemarks(SQLiteConnection connection, DMetadata metadata, Guid noneStateId)
        {
            var bimRemarkType = metadata.Types.FirstOrDefault(x => x.Name == BIM_REMARK_TYPE_NAME);
            if (bimRemarkType == null)
                return;

            using (var objectUpdaterOld = new ObjectUpdaterOld(connection))
            using (var objectsAllGuidsSelector = new ObjectsAllGuidsSelector(connection.AsConnectionPool()))
            using (var objectsAllSelectorLimitOld = new ObjectsAllSelectorLimitOld(connection.AsConnectionPool()))
            {
                foreach (var obj in objectsAllSelectorLimitOld.EnumerateToUpdate(objectsAllGuidsSelector, CancellationToken.None))
                {
                    if (obj.TypeId != bimRemarkType.Id)
                        continue;

                    if (!obj.Attributes.TryGetValue(STATE_ATTRIBUTE_NAME, out var stateValue) || stateValue == null)
                    {
                        obj.Attributes[STATE_ATTRIBUTE_NAME] =  new DValue { GuidValue = noneStateId };
                        objectUpdaterOld.UpdateAsync(obj).GetAwaiter().GetResult();
                    }
                }
            }
        }

        /// <summary>
        /// Builds one filter text, with one entry per line in the form "name|conditions", and
        /// writes the same text into the settings of each position unit directly under org unit 0.
        /// </summary>
        private void SetBimAnnotationsFilters(SettingsAllKeysSelector settingAllSelector, SettingsSelector settingSelector, SettingsUpdater settingsUpdater, OrganizationUnitFinder orgUnitSelectorFinder, DMetadata metadata, BimModelIssueStatesIdsMap statesIdsMap)
        {
            string allAnnotationsDisplayName = "All annotations";
            string acceptedDisplayName = "Accepted";
            string declinedDisplayName = "Declined";
            string noneDisplayName = "Rejected";
            string deletedDisplayName = "Deleted";

            if (new CyrillicHelper(metadata).IsCyrillic)
            {
                allAnnotationsDisplayName = "Все замечания";
                acceptedDisplayName = "Принятые";
                declinedDisplayName = "Отклоненные";
                noneDisplayName = "Необработанные";
                deletedDisplayName = "Удаленные";
            }

            var issueType = metadata.Types.FirstOrDefault(x => x.Name == BIM_ISSUE_TYPE_NAME);
            if (issueType == null)
                return;

            var remarkType = metadata.Types.FirstOrDefault(x => x.Name == BIM_REMARK_TYPE_NAME);
            if (remarkType == null)
                return;

            // The issue type can lack a state attribute when only the remark step changed
            // metadata. No filter is written then.
            var stateAttr = issueType.Attributes.FirstOrDefault(x => x.Name == STATE_ATTRIBUTE_NAME);
            if (stateAttr == null)
                return;

            // The "All annotations" entry spans both types and excludes deleted ones through the
            // leading "-" on its attribute condition.
            var bimModelIssueFilter = $"{allAnnotationsDisplayName}|→type {issueType.Id}, {remarkType.Id}" +
                          $"; -→attribute {stateAttr.Title}: {statesIdsMap.DeletedStateId};";

            // The accepted and declined entries are added only when those states were found. With
            // neither found, the text has three lines: all, the none entry and the deleted entry.
            if (statesIdsMap.AcceptedStateId != Guid.Empty)
                bimModelIssueFilter += $"{Environment.NewLine}{acceptedDisplayName}|" +
                              $"→type {issueType.Id}; " +
                              $"→attribute {stateAttr.Title}: {statesIdsMap.AcceptedStateId};";

            if (statesIdsMap.RejectedStateId != Guid.Empty)
                bimModelIssueFilter += $"{Environment.NewLine}{declinedDisplayName}|" +
                              $"→type {issueType.Id}; " +
                              $"→attribute {stateAttr.Title}: {statesIdsMap.RejectedStateId};";

            bimModelIssueFilter += $"{Environment.NewLine}{noneDisplayName}|→type {issueType.Id}; " +
                              $"→attribute {stateAttr.Title}: {statesIdsMap.NoneStateId};";

            bimModelIssueFilter += $"{Environment.NewLine}{deletedDisplayName}|→type {issueType.Id}, {remarkType.Id}" +
                              $"; →attribute {stateAttr.Title}: {statesIdsMap.DeletedStateId};";


            // All user keys are fetched once, so settings are loaded only for units that already
            // have them, and a new collection is used otherwise.
            var existingUserKeys = settingAllSelector.SelectAsync().GetAwaiter().GetResult()!;

            // Only the direct children of unit 0 are examined, and each child is fetched again to
            // read its kind. Units that are not positions are skipped.
            var findOrgUnitsResult = orgUnitSelectorFinder.FindAsync(0);
            var personsUnitRootId = findOrgUnitsResult.GetAwaiter().GetResult().Children;
            foreach (var unit in personsUnitRootId)
            {
                var orgUnit = orgUnitSelectorFinder.FindAsync(unit).GetAwaiter().GetResult();
                if (!orgUnit.Kind.Equals(OrgUnitKind.Position))
                    continue;

                var unitUserKey = SettingsHelper.GetUserKeyByOrganisationUnitId(unit);
                var existingSettings = existingUserKeys.Contains(unitUserKey) 
                                       ? settingSelector.SelectAsync(unitUserKey).GetAwaiter().GetResult() 
                                       : new DSettingsCollection();

                // Any earlier value under this key is overwritten, while the unit's other settings
                // are kept and saved back with it.
                existingSettings.Values[BIM_ANNOTATIONS_FILTER_SETTINGS_KEY] = bimModelIssueFilter;
                settingsUpdater.UpdateAsync(unitUserKey, existingSettings).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Reuses a non-deleted state whose name matches "deleted" exactly, which is case-sensitive
        /// unlike the accepted and declined lookups. Otherwise it adds a new completion state to
        /// the metadata and returns the new id.
        /// </summary>
        private Guid GetActualDeletedStateId(DMetadata metadata)
        {
            var deletedState = metadata.UserStates.FirstOrDefault(x => x.Name == DELETED_STATE_NAME && !x.IsDeleted);
            if (deletedState != null)
                return deletedState.Id;

            var state = new MUserState
            {
                Id = Guid.NewGuid(),
                Name = DELETED_STATE_NAME,
                Title = _cyrillicHelper.IsCyrillic? "Удалено"  : "Deleted",
                Icon = IconLoader.LoadIcon("revoked.svg"),
                IsCompletionState = true,
            };
            metadata.UserStates.Add(state);

            return state.Id;
        }

        #endregion

        /// <summary>
        /// Guid.Empty in AcceptedStateId or RejectedStateId means that state was not found on the
        /// issue state machine.
        /// </summary>
        private class BimModelIssueStatesIdsMap
        {
            public BimModelIssueStatesIdsMap(Guid acceptedStateId, Guid rejectedStateId, Guid deletedStateId)
            {
                AcceptedStateId = acceptedStateId;
                RejectedStateId = rejectedStateId;
                DeletedStateId = deletedStateId;
            }

            /// <summary>
            /// This is a fixed identifier, parsed on each read and the same for every map.
            /// </summary>
            public Guid NoneStateId => Guid.Parse("d8ae8c3a-6f46-45d2-835b-563fe2b47acd");

            public Guid AcceptedStateId { get; }

            public Guid RejectedStateId { get; }

            public Guid DeletedStateId { get; }
        }
    }
}
