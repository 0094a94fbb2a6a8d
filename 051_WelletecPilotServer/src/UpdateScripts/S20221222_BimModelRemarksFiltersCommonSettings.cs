/*
 * Migrates BIM metadata so that the issue and remark types share a "deleted" state. The issue
 * type's state machine gains a transition from each of its states to deleted, plus a restore path
 * from deleted to a fixed "none" state. A remark type with no state attribute gets one, backed by
 * a new state machine that only deletes and restores. If either type changed, the metadata version
 * is bumped and saved, and an annotation filter text is written into the settings of each position
 * directly under the root unit. When the remark attribute was added, remark objects with no state
 * are given the none state.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.DataClasses.Utils;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20221222_BimModelRemarksFiltersCommonSettings : DatabaseUpdateScript
    {
        private const string BIM_ISSUE_TYPE_NAME = "bim_modelIssue";
        private const string BIM_REMARK_TYPE_NAME = "bim_modelRemark";
        private const string STATE_ATTRIBUTE_NAME = "state";
        private const string ACCEPTED_STATE_NAME = "accepted";
        private const string REJECTED_STATE_NAME = "declined";
        private const string DELETED_STATE_NAME = "deleted";
        /// <summary>
        /// Settings key under which each position's annotation filter text is stored; any existing
        /// value under it is overwritten.
        /// </summary>
        private const string BIM_ANNOTATIONS_FILTER_SETTINGS_KEY = "AnnotationBIMFilter-5324FF95-2778-41A0-8B82-B9F67FBAD41C";
        private const string BIM_ISSUE_STATE_MACHINE_TITLE = "BIM Model Issue";
        private const string BIM_REMARK_STATE_MACHINE_TITLE = "BIM Model Remark";
        /// <summary>
        /// Set from the loaded metadata in UpdateMainAsync before anything else runs, because the
        /// deleted-state, attribute and transition builders read it for their titles.
        /// </summary>
        private CyrillicHelper _cyrillicHelper;

        public override int PragmaToVersion => 20221222;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            // The selectors take the pooled view of the connection, while the updaters write
            // through the raw connection.
            var connectionPool = connection.AsConnectionPool();
            
            using (var metaSelector = new MetadataSelector(connectionPool))
            using (var metaUpdater = new MetadataUpdater(connection))
            using (var settingSelector = new SettingsSelector(connectionPool))
            using (var orgUnitSelectorFinder = new OrganizationUnitFinder(connectionPool))
            using (var settingAllSelector = new SettingsAllKeysSelector(connectionPool))
            using (var settingsUpdater = new SettingsUpdater(connection))
            {
                var metadata = await metaSelector.SelectAsync();
                _cyrillicHelper = new CyrillicHelper(metadata);
                // The issue update must run first: it yields the state id map, including a deleted
                // state that is created in metadata if none exists, and the remark update builds
                // on it.
                var bimModelIssueTypeUpdated = UpdatedBimModelIssueStateAttr(metadata, out var statesIdsMap);
                var bimModelRemarkTypeUpdated = UpdatedBimModelRemarkStateAttr(metadata, statesIdsMap);

                if (bimModelIssueTypeUpdated || bimModelRemarkTypeUpdated)
                {
                    // The version is raised before saving, so the saved metadata carries the new
                    // version.
                    metadata.Version++;
                    await metaUpdater.UpdateAsync(metadata);
                    // Filters are written only after the metadata with the new states has been
                    // saved.
                    SetBimAnnotationsFilters(settingAllSelector, settingSelector, settingsUpdater, orgUnitSelectorFinder, metadata, statesIdsMap);
                }

                // Runs only when the remark type gained its state attribute, so existing remark
                // objects get a value for the new attribute.
                if (bimModelRemarkTypeUpdated)
                    SetNoneStateForAllBimModelRemarks(connection, metadata, statesIdsMap.NoneStateId);
            }
        }

        /// <summary>
        /// Returns false and leaves the state machine unchanged when the issue type, its state
        /// attribute or its state machine is missing. The out map is set on every path.
        /// </summary>
        private bool UpdatedBimModelIssueStateAttr(DMetadata metadata, out BimModelIssueStatesIdsMap statesIdsMap)
        {
            var actualDeletedStateId = GetActualDeletedStateId(metadata);
            // Preassigned so that early returns still hand the remark update a valid deleted state
            // id; accepted and rejected stay Guid.Empty.
            statesIdsMap = new BimModelIssueStatesIdsMap(Guid.Empty, Guid.Empty, actualDeletedStateId);
            var mType = metadata.Types.FirstOrDefault(x => x.Name == BIM_ISSUE_TYPE_NAME);

            if (mType == null)
                return false;

            var stateAttr = mType.Attributes.FirstOrDefault(x => x.Name == STATE_ATTRIBUTE_NAME);
            if (stateAttr == null)
                return false;

            var stateMachine = GetStateMachine(metadata, stateAttr);
            if (stateMachine == null)
                return false;

            var acceptedStateId = Guid.Empty;
            var rejectedStateId = Guid.Empty;

            // Only live user states are matched, by name and ignoring case. If several keys match
            // the same name, the last one wins.
            foreach (var stateKey in stateMachine.StateTransitions.Keys)
            {
                var mUserState = metadata.UserStates.FirstOrDefault(x => x.Id == stateKey && !x.IsDeleted);

                if (mUserState != null && mUserState.Name.Equals(ACCEPTED_STATE_NAME, StringComparison.InvariantCultureIgnoreCase))
                    acceptedStateId = mUserState.Id;

                if (mUserState != null && mUserState.Name.Equals(REJECTED_STATE_NAME, StringComparison.InvariantCultureIgnoreCase))
                    rejectedStateId = mUserState.Id;
            }

            // Rebuilt with whatever accepted and rejected ids were found. Either can still be
            // Guid.Empty, which later suppresses its filter line.
            statesIdsMap = new BimModelIssueStatesIdsMap(acceptedStateId, rejectedStateId, actualDeletedStateId);
            AddToDeletedAndRestoreTransitions(stateMachine, statesIdsMap);
            stateMachine.Title = BIM_ISSUE_STATE_MACHINE_TITLE;
            return true;
        }

        /// <summary>
        /// Returns false when the remark type is missing or already has a state attribute, so
        /// running this again does not add a second attribute or state machine.
        /// </summary>
        private bool UpdatedBimModelRemarkStateAttr(DMetadata metadata, BimModelIssueStatesIdsMap statesIdsMap)
        {
            var mType = metadata.Types.FirstOrDefault(x => x.Name == BIM_REMARK_TYPE_NAME);

            if (mType == null)
                return false;

            var mAttribute = mType.Attributes.FirstOrDefault(x => x.Name == STATE_ATTRIBUTE_NAME);

            if (mAttribute != null)
                return false;

            // есть только удаление
            var mUserStateMachine = new MUserStateMachine { Id = Guid.NewGuid(), Title = BIM_REMARK_STATE_MACHINE_TITLE };
            // The new machine has two entries: none has a Delete transition to deleted, and
            // deleted has a Restore transition back to none.
            mUserStateMachine.StateTransitions[statesIdsMap.NoneStateId] = new[] { GetToDeletedStateTransition(statesIdsMap.DeletedStateId) };
            mUserStateMachine.StateTransitions[statesIdsMap.DeletedStateId] = new[] { GetRestoreStateTransition(statesIdsMap.NoneStateId) };
            metadata.StateMachines.Add(mUserStateMachine);

            // The configuration links the attribute to the new machine by its id, and its AutoFill
            // settings name the none state.
            var autoFillString =
                $"<UserStateRootNode StateMachineId=\"{mUserStateMachine.Id}\">\r\n" +
                "  <Configuration AutoFill=\"OnOpen\" AutoFillStateName=\"none\" />\r\n" +
                "</UserStateRootNode>";

            mAttribute = new MAttribute
            {
                Title = _cyrillicHelper.IsCyrillic ? "Состояние" : "State",
                Name = STATE_ATTRIBUTE_NAME,
                Type = MAttrType.UserState,
                Configuration = autoFillString,
                IsService = true,
            };
            mType.Attributes.Add(mAttribute);
            return true;
        }

        private MUserStateMachine GetStateMachine(DMetadata metadata, MAttribute stateAttr)
        {
            // An empty configuration gives Guid.Empty and therefore a null result; XElement.Parse
            // throws on configuration text that is not valid XML.
            var stateMachineId = !string.IsNullOrEmpty(stateAttr.Configuration)
                ? UserStateConfiguration.GetStateMachineId(XElement.Parse(stateAttr.Configuration))
                : Guid.Empty;
            var mUserStateMachine = stateMachineId != Guid.Empty
                ? metadata.StateMachines.FirstOrDefault(x => x.Id == stateMachineId)
                : null;
            return mUserStateMachine;
        }

        /// <summary>
        /// Добавляем переходы  из любого в удалено
        /// Добавляем переход из удалено в состояние по умолчанию         
        /// </summary>
        private void AddToDeletedAndRestoreTransitions(MUserStateMachine stateMachine, BimModelIssueStatesIdsMap statesIdsMap)
        {
            var toDeletedTransition = GetToDeletedStateTransition(statesIdsMap.DeletedStateId);
            var restoreTransition = GetRestoreStateTransition(statesIdsMap.NoneStateId);
            // The loop runs over a copied list because it overwrites entries of the same
            // dictionary while going through it.
            var transitions = stateMachine.StateTransitions.ToList();
            
            foreach (var stateTransition in transitions)
            {
                // A state with transitions keeps them and gains the delete transition, so
                // [toAccepted] becomes [toAccepted, Delete]; a null or empty list becomes just
                // [Delete].
                stateMachine.StateTransitions[stateTransition.Key] = stateTransition.Value?.Any() == true
                    ? stateTransition.Value.Union(new[] { toDeletedTransition }).ToArray()
                    : new[] { toDeletedTransition };
            }
            
            // Runs after the loop, so if deleted was already a key, the delete transition the loop
            // gave it is replaced by the single restore transition.
            stateMachine.StateTransitions[toDeletedTransition.StateTo] = new[] { restoreTransition };
        }

        private MTransition GetToDeletedStateTransition(Guid deletedStateId)
        {
            return new MTransition
            {
                StateTo = deletedStateId,
                AvailableForPositionsSource = new[] { "&initiator" },
                DisplayName = _cyrillicHelper.IsCyrillic ? "Удалить" : "Delete"
            };
        }

        private MTransition GetRestoreStateTransition(Guid noneStateId)
        {
            return new MTransition
            {
                StateTo = noneStateId,
                AvailableForPositionsSource = new[] { "&initiator" },
                DisplayName = _cyrillicHelper.IsCyrillic ? "Восстановить" : "Restore"
            };
        }

        /// <summary>
        /// Runs through all objects and fills the state only on remark objects whose state is
        /// missing or null, saving each one synchronously as it goes.
        /// </summary>
        private void SetNoneStateForAllBimModelRemarks(SQLiteConnection connection, DMetadata metadata, Guid noneStateId)
        {
            var mType = metadata.Types.FirstOrDefault(x => x.Name == BIM_REMARK_TYPE_NAME);

            if (mType == null)
                return;

            using (var updater = new ObjectUpdaterOld(connection))
            using (var objectUpdater = new ObjectsAllGuidsSelector(connection.AsConnectionPool()))
            using (var objectAllSelector = new ObjectsAllSelectorLimitOld(connection.AsConnectionPool()))
            {
                foreach (var dObject in objectAllSelector.EnumerateToUpdate(objectUpdater, CancellationToken.None, 10000))
                {
                    if (dObject.TypeId != mType.Id) continue;
                    // Objects that already hold a non-null state are left as they are.
                    if(dObject.Attributes.TryGetValue(STATE_ATTRIBUTE_NAME, out var value) && value != null) continue;
                    dObject.Attributes[STATE_ATTRIBUTE_NAME] = new DValue { GuidValue = noneStateId };
                    updater.UpdateAsync(dObject).GetAwaiter().GetResult();
                }
            }
        }

        /// <summary>
        /// Builds one multi-line filter text and stores it under the filter key for each position
        /// directly under the root organisation unit.
        /// </summary>
        private void SetBimAnnotationsFilters(
            SettingsAllKeysSelector settingAllSelector,
            SettingsSelector settingSelector,
            SettingsUpdater settingsUpdater,
            OrganizationUnitFinder orgUnitSelectorFinder,
            DMetadata metadata,
            BimModelIssueStatesIdsMap statesIdsMap)
        {
            var allAnnotationsText = "All annotations";
            var acceptedItemText = "Accepted";
            var rejectedItemText = "Declined";
            var noneStateItemText = "Rejected";
            var deletedItemText = "Deleted";

            // A separate helper is built here from the same metadata, so the labels follow the
            // same language choice as the field.
            var cyrillicHelper = new CyrillicHelper(metadata);
            if (cyrillicHelper.IsCyrillic)
            {
                allAnnotationsText = "Все замечания";
                acceptedItemText = "Принятые";
                rejectedItemText = "Отклоненные";
                noneStateItemText = "Необработанные";
                deletedItemText = "Удаленные";
            }

            var issue = metadata.Types.FirstOrDefault(x => x.Name == BIM_ISSUE_TYPE_NAME);
            if (issue == null)
                return;

            var remark = metadata.Types.FirstOrDefault(x => x.Name == BIM_REMARK_TYPE_NAME);
            if (remark == null)
                return;

            // The issue type may have no state attribute. This can happen when only the
            // remark type was updated. No filters are written in that case.
            var attribute = issue.Attributes.FirstOrDefault(x => x.Name == STATE_ATTRIBUTE_NAME);
            if (attribute == null)
                return;
            
            // The first line covers both type ids and puts a "-"-prefixed attribute condition on
            // the deleted state. Later lines each add one more state condition.
            var stateFilterSetting =
                $"{allAnnotationsText}|→type {issue.Id}, {remark.Id}; -→attribute {attribute.Title}: {statesIdsMap.DeletedStateId};";
            // Accepted and rejected lines are added only when those states were found. With both
            // found the text has five lines; with neither it has three.
            if (statesIdsMap.AcceptedStateId != Guid.Empty)
                stateFilterSetting += $"{Environment.NewLine}{acceptedItemText}|→type {issue.Id}; →attribute {attribute.Title}: {statesIdsMap.AcceptedStateId};";
            if (statesIdsMap.RejectedStateId != Guid.Empty)
                stateFilterSetting += $"{Environment.NewLine}{rejectedItemText}|→type {issue.Id}; →attribute {attribute.Title}: {statesIdsMap.RejectedStateId};";
            stateFilterSetting +=
                $"{Environment.NewLine}{noneStateItemText}|→type {issue.Id}; →attribute {attribute.Title}: {statesIdsMap.NoneStateId};" +
                $"{Environment.NewLine}{deletedItemText}|→type {issue.Id}, {remark.Id}; →attribute {attribute.Title}: {statesIdsMap.DeletedStateId};";

            // All existing settings keys are loaded once, so each position can be checked for an
            // existing settings collection without a further query.
            var allUsersKeys = settingAllSelector.SelectAsync().GetAwaiter().GetResult();
            var rootUserGroup = orgUnitSelectorFinder.FindAsync(0).GetAwaiter().GetResult();                    // берем корневую группу

            // Only the direct children of the root are visited, and any child that is not a
            // position is skipped. Units nested deeper are not reached.
            foreach (var userOrUserGroupId in rootUserGroup.Children)                                           // перебираем группы в корневой группе
            {
                var ou = orgUnitSelectorFinder.FindAsync(userOrUserGroupId).GetAwaiter().GetResult();
                if (!ou.Kind.Equals(OrgUnitKind.Position))
                    continue;

                var key = SettingsHelper.GetUserKeyByOrganisationUnitId(userOrUserGroupId);                     // получаем пользовательский ключ для настроек по Id юзера
                var settingsCollection = allUsersKeys.Contains(key)                                             // если у нас есть такой ключ
                    ? settingSelector.SelectAsync(key).GetAwaiter().GetResult()
                    : new DSettingsCollection();                                                                // то заводим новые
                settingsCollection.Values[BIM_ANNOTATIONS_FILTER_SETTINGS_KEY] = stateFilterSetting;            // изменяем/добавляем ключ с фильтром аннотации
                settingsUpdater.UpdateAsync(key, settingsCollection).GetAwaiter().GetResult();                  // и обновляем по этому ключу                                
            }
        }

        /// <summary>
        /// Reuses the first live state whose name is exactly "deleted", matched case-sensitively
        /// unlike the accepted and rejected lookups. Otherwise it adds a new completion state to
        /// the metadata, which is saved only if one of the types was updated.
        /// </summary>
        private Guid GetActualDeletedStateId(DMetadata metadata)
        {
            var userState = metadata.UserStates.FirstOrDefault(x => x.Name == DELETED_STATE_NAME && !x.IsDeleted);
            if (userState != null)
                return userState.Id;

            userState = new MUserState
            {
                Id = Guid.NewGuid(),
                Name = DELETED_STATE_NAME,
                Title = _cyrillicHelper.IsCyrillic
                    ? "Удалено"
                    : "Deleted",
                Icon = IconLoader.LoadIcon("revoked.svg"),
                IsCompletionState = true,
            };

            metadata.UserStates.Add(userState);
            return userState.Id;
        }

        /// <summary>
        /// Holds the state ids shared by the issue and remark updates and by the filter text.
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
            /// A fixed id parsed on each access and shared by both types as their none or default
            /// state.
            /// </summary>
            public Guid NoneStateId => Guid.Parse("d8ae8c3a-6f46-45d2-835b-563fe2b47acd");
            public Guid AcceptedStateId { get; }
            public Guid RejectedStateId { get; }
            public Guid DeletedStateId { get; }
        }
    }
}
