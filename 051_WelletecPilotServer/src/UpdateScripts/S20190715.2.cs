/*
 * Converts objects stored under the old task model in a SQLite database into objects of the new
 * workflow, stage and task types. UpdateMainAsync first marks the three old types as deleted in
 * the metadata. It then walks every object of the old workflow type. A workflow holding exactly
 * one stage with exactly one plain task becomes a single standalone task; any other workflow
 * becomes a common workflow with common stages and typed tasks. Each converted source object gets
 * a ConvertedTaskId attribute pointing at its replacement. Old task ids are mapped to new ones in
 * _taskMap, which only UpdateMainAsync fills, so UpdateMessagesAsync repoints chat relations only
 * when it runs afterwards on the same instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Core.UpdateScripts;
using static Welletec.Pilot.Core.UpdateScripts.OldSystemAttributes;

namespace Welletec.Pilot.Server.UpdateScripts
{
    /// <summary>
    /// Instance state (_taskMap) carries data from the main-database phase into the
    /// messages-database phase, so both phases must use one object.
    /// </summary>
    public class S20190715 : DatabaseUpdateScript
    {
        /// <summary>
        /// Type names looked up both by CachedMetadata and by DeleteOldTypesAsync, which marks
        /// these types deleted.
        /// </summary>
        public const string TASK = "Task";
        public const string TASK_STAGE = "Task_Stage";
        public const string TASK_WORKFLOW = "Task_Workflow";

        /// <summary>
        /// Maps each old task id to the id of the task created from it. CreateTask fills it through
        /// the indexer, so a repeated old id keeps only its latest new id.
        /// </summary>
        private readonly Dictionary<Guid, Guid> _taskMap = new Dictionary<Guid, Guid>();
        /// <summary>
        /// Names of old system attributes from OldSystemAttributes; ConvertToTask copies every old
        /// attribute except these ones.
        /// </summary>
        private readonly HashSet<string> _taskSystemAttributes = new HashSet<string>(GetTaskSystemAttributes());
        /// <summary>
        /// Static, so ids recorded here persist across all instances of this class for the lifetime
        /// of the process, not just one run.
        /// </summary>
        private static readonly HashSet<Guid> _processed = new HashSet<Guid>();

        /// <summary>
        /// Values match the integer stored in the old TaskKind attribute, which GetTaskKind casts
        /// directly; an unlisted integer reaches GetTaskTypeId and throws NotSupportedException
        /// there.
        /// </summary>
        private enum TaskKind
        {
            Task = 0,
            Agreement = 1,
            Acquaintance = 2
        }

        /// <summary>
        /// Reuses one prepared REPLACE command for every history item; SQLite REPLACE removes any
        /// row that clashes on a unique key and then inserts, so rewriting an item with the same id
        /// overwrites it.
        /// </summary>
        private class HistoryItemUpdaterOld : IDisposable
        {
            private readonly SQLiteCommand _command;
            private readonly SQLiteParameter _paramId;
            private readonly SQLiteParameter _paramObjectId;
            private readonly SQLiteParameter _paramReason;
            private readonly SQLiteParameter _paramCreatorId;
            private readonly SQLiteParameter _paramCreated;
            private readonly SQLiteParameter _paramObject;

            public HistoryItemUpdaterOld(SQLiteConnection connection)
            {
                // The command and its parameters are built once; UpdateAsync only changes the
                // parameter values before each execution.
                _command = new SQLiteCommand(connection)
                {
                    CommandText =
                        "REPLACE INTO [history_items] ([id], [object_id], [reason], [creator_id], [created], [object]) VALUES (@id, @objectId, @reason, @creatorId, @created, @object)"
                };
                _paramId = new SQLiteParameter {DbType = DbType.Guid, ParameterName = "@id"};
                _paramObjectId = new SQLiteParameter {DbType = DbType.Guid, ParameterName = "@objectId"};
                _paramReason = new SQLiteParameter {DbType = DbType.String, ParameterName = "@reason"};
                _paramCreatorId = new SQLiteParameter {DbType = DbType.Int32, ParameterName = "@creatorId"};
                _paramCreated = new SQLiteParameter {DbType = DbType.DateTime, ParameterName = "@created"};
                _paramObject = new SQLiteParameter {DbType = DbType.Binary, ParameterName = "@object"};
                _command.Parameters.Add(_paramId);
                _command.Parameters.Add(_paramObjectId);
                _command.Parameters.Add(_paramReason);
                _command.Parameters.Add(_paramCreatorId);
                _command.Parameters.Add(_paramCreated);
                _command.Parameters.Add(_paramObject);
            }

            /// <summary>
            /// Copies the item's scalar fields into the parameters and protobuf-serializes the
            /// snapshot object into the binary object column.
            /// </summary>
            public async Task UpdateAsync(DHistoryItem historyItem)
            {
                _paramId.Value = historyItem.Id;
                _paramObjectId.Value = historyItem.ObjectId;
                _paramReason.Value = historyItem.Reason;
                _paramCreatorId.Value = historyItem.CreatorId;
                _paramCreated.Value = historyItem.Created;
                using (var memoryStream = new MemoryStream())
                {
                    DataClasses.ProtoSerializer.Serialize(memoryStream, historyItem.Object);
                    _paramObject.Value = memoryStream.ToArray();
                }

                await _command.ExecuteNonQueryAsync();
            }

            public void Dispose()
            {
                _command.Dispose();
            }
        }

        /// <summary>
        /// Resolves state and type ids by name once, before traversal starts. Each lookup uses
        /// First, so a missing state or type name throws InvalidOperationException and no object is
        /// converted.
        /// </summary>
        private class CachedMetadata
        {
            private readonly HashSet<int> _people;

            public CachedMetadata(DMetadata metadata, IReadOnlyList<DPerson> people,
                Dictionary<int, DOrganisationUnit> orgUnits)
            {
                OrgUnits = orgUnits;

                AssignedStateId = metadata.UserStates.First(x => x.Name == "assigned").Id;
                InProgressStateId = metadata.UserStates.First(x => x.Name == "inProgress").Id;
                OnValidationStateId = metadata.UserStates.First(x => x.Name == "onValidation").Id;
                DoneStateId = metadata.UserStates.First(x => x.Name == "done").Id;
                ApprovedStateId = metadata.UserStates.First(x => x.Name == "approved").Id;
                ReadStateId = metadata.UserStates.First(x => x.Name == "read").Id;
                WorkflowRunningStateId = metadata.UserStates.First(x => x.Name == "workflowRunning").Id;
                WorkflowCompletedStateId = metadata.UserStates.First(x => x.Name == "workflowCompleted").Id;
                NoExecutorStateId = metadata.UserStates.First(x => x.Name == "noExecutor").Id;

                OldWorkflowTypeId = metadata.Types.First(x => x.Name == TASK_WORKFLOW).Id;
                OldStageTypeId = metadata.Types.First(x => x.Name == TASK_STAGE).Id;
                SimpleTaskTypeId = metadata.Types.First(x => x.Name == "task_simple").Id;
                ApprovalTaskTypeId = metadata.Types.First(x => x.Name == "task_approval").Id;
                ToReadTaskTypeId = metadata.Types.First(x => x.Name == "task_toReadDocument").Id;
                CommonWorkflowTypeId = metadata.Types.First(x => x.Name == "workflow_common").Id;
                CommonStageTypeId = metadata.Types.First(x => x.Name == "stage_common").Id;

                // Only person ids are kept; FixPerson needs nothing else from the people list.
                _people = new HashSet<int>(people.Select(x => x.Id));
            }

            public Dictionary<int, DOrganisationUnit> OrgUnits { get; }

            public Guid AssignedStateId { get; }
            public Guid InProgressStateId { get; }
            public Guid OnValidationStateId { get; }
            public Guid DoneStateId { get; }
            public Guid ApprovedStateId { get; }
            public Guid ReadStateId { get; }
            public Guid WorkflowRunningStateId { get; }
            public Guid WorkflowCompletedStateId { get; }
            public Guid NoExecutorStateId { get; }

            public int OldWorkflowTypeId { get; }
            public int OldStageTypeId { get; }
            public int SimpleTaskTypeId { get; }
            public int ApprovalTaskTypeId { get; }
            public int ToReadTaskTypeId { get; }
            public int CommonWorkflowTypeId { get; }
            public int CommonStageTypeId { get; }

            /// <summary>
            /// Revoked counts as completion too, so a cancelled task does not keep its stage or
            /// workflow from being completed.
            /// </summary>
            public bool IsCompletionState(Guid state)
            {
                return state == DoneStateId || state == ApprovedStateId || state == ReadStateId ||
                       state == WorkflowCompletedStateId || state == SystemStates.TASK_REVOKED_STATE_ID;
            }

            /// <summary>
            /// Keeps known ids and replaces unknown ones with the first id the set enumerates. With
            /// people {5, 7}, FixPerson(9) returns 5 or 7, never 9. An empty people list makes
            /// First throw.
            /// </summary>
            public int FixPerson(int personId)
            {
                if (_people.Contains(personId))
                    return personId;
                return _people.First();
            }
        }

        /// <summary>
        /// Combines child states into a parent state: completed when every added state is a
        /// completion state, otherwise running when any added state is not NONE, otherwise NONE.
        /// With no states added the result is completed, because _areAllCompleted starts true.
        /// </summary>
        private class WorkflowStateAggregator
        {
            private readonly CachedMetadata _metadata;

            private bool _isAnyRunning;
            private bool _areAllCompleted = true;

            public WorkflowStateAggregator(CachedMetadata metadata)
            {
                _metadata = metadata;
            }

            public Guid GetAggregatedState()
            {
                if (_areAllCompleted)
                    return _metadata.WorkflowCompletedStateId;
                if (_isAnyRunning)
                    return _metadata.WorkflowRunningStateId;
                return SystemStates.NONE_STATE_ID;
            }

            /// <summary>
            /// Example: adding done and then inProgress clears _areAllCompleted and sets
            /// _isAnyRunning, giving running. Adding only NONE gives NONE, since NONE is not a
            /// completion state.
            /// </summary>
            public void AddState(Guid stateId)
            {
                if (stateId != SystemStates.NONE_STATE_ID)
                    _isAnyRunning = true;
                if (!_metadata.IsCompletionState(stateId))
                    _areAllCompleted = false;
            }
        }

        /// <summary>
        /// Rewrites the object_id of relations in the messages database from an old task id to its
        /// replacement, using one reused prepared command.
        /// </summary>
        private class ChatRelationReplacer : IDisposable
        {
            private readonly SQLiteCommand _command;
            private readonly SQLiteParameter _paramOldId;
            private readonly SQLiteParameter _paramNewId;

            public ChatRelationReplacer(SQLiteConnection connection)
            {
                _command = new SQLiteCommand(connection)
                {
                    CommandText = "UPDATE [relations] set object_id = @newId where object_id = @oldId"
                };

                _paramOldId = new SQLiteParameter(DbType.Guid) {ParameterName = "@oldId"};
                _paramNewId = new SQLiteParameter(DbType.Guid) {ParameterName = "@newId"};
                _command.Parameters.Add(_paramOldId);
                _command.Parameters.Add(_paramNewId);
            }

            public async Task ReplaceAsync(Guid oldId, Guid newId)
            {
                _paramOldId.Value = oldId;
                _paramNewId.Value = newId;
                await _command.ExecuteNonQueryAsync();
            }

            public void Dispose()
            {
                _command.Dispose();
            }
        }

        /// <summary>
        /// Target schema version this script brings the database to.
        /// </summary>
        public override int PragmaToVersion => 20190715;

        /// <summary>
        /// Order matters: the old types are marked deleted and saved first. CachedMetadata then
        /// reads their ids from the same metadata object; the flag does not remove them from the
        /// list, so First still finds them.
        /// </summary>
        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            IConnectionPool connectionPool = connection.AsConnectionPool();

            using (var orgUnitSelector = new OrganizationUnitSelector(connectionPool))
            using (var metadataSelector = new MetadataSelector(connectionPool))
            using (var metadataUpdater = new MetadataUpdater(connection))
            using (var objectSelectorLimit = new ObjectsAllSelectorLimitOld(connectionPool))
            using (var objectSelector = new ObjectSelectorOld(connectionPool))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            using (var peopleSelector = new PersonSelector(connectionPool))
            using (var guidsSelector = new ObjectsAllGuidsSelector(connectionPool))
            using (var historyItemUpdater = new HistoryItemUpdaterOld(connection))
            {
                var metadata = await metadataSelector.SelectAsync();
                await DeleteOldTypesAsync(metadata, metadataUpdater);

                // Org units are keyed by id, which is also how executor positions are looked up in
                // ConvertToTask and GetBosses.
                var orgUnits =
                    (await orgUnitSelector.SelectAsync()).ToDictionary(x => x.Id);
                var people = await peopleSelector.SelectAsync();
                var cachedMetadata = new CachedMetadata(metadata, people, orgUnits);
                // Only old workflows start processing; their stages and tasks are reached through
                // each workflow's children rather than through the traversal.
                await TraverseAsync(objectSelectorLimit, cachedMetadata.OldWorkflowTypeId,
                    x => ProcessWorkflowAsync(x, cachedMetadata, objectSelector, objectUpdater, historyItemUpdater),
                    guidsSelector);
            }
        }

        /// <summary>
        /// Runs over whatever _taskMap holds, so on a fresh instance it changes nothing.
        /// </summary>
        public override async Task UpdateMessagesAsync(SQLiteConnection connection, SQLiteConnection messagesConnection)
        {
            using (var chatRelationReplacer = new ChatRelationReplacer(messagesConnection))
            {
                foreach (var item in _taskMap)
                {
                    await chatRelationReplacer.ReplaceAsync(item.Key, item.Value);
                }
            }
        }

        /// <summary>
        /// Tries the single-task shortcut first and falls back to full workflow conversion when the
        /// shape does not match.
        /// </summary>
        private async Task ProcessWorkflowAsync(
            DObject workflow,
            CachedMetadata metadata,
            ObjectSelectorOld objectSelector,
            ObjectUpdaterOld objectUpdaterOld,
            HistoryItemUpdaterOld historyItemUpdater)
        {
            if (await TryProcessSimpleTaskWorkflowAsync(workflow, metadata, objectSelector, objectUpdaterOld,
                historyItemUpdater))
                return;

            await ProcessCommonWorkflowAsync(workflow, metadata, objectSelector, objectUpdaterOld, historyItemUpdater);
        }

        /// <summary>
        /// Matches only workflow -&gt; one stage -&gt; one task whose TaskKind attribute exists and
        /// has IntValue 0. A missing attribute or any other kind sends the workflow down the common
        /// path.
        /// </summary>
        private async Task<bool> TryProcessSimpleTaskWorkflowAsync(
            DObject workflow,
            CachedMetadata metadata,
            ObjectSelectorOld objectSelector,
            ObjectUpdaterOld objectUpdaterOld,
            HistoryItemUpdaterOld historyItemUpdater)
        {
            if (workflow.Children.Count != 1)
                return false;

            var stage = await objectSelector.SelectAsync(workflow.Children[0].ObjectId);
            if (stage.Children.Count != 1)
                return false;

            var task = await objectSelector.SelectAsync(stage.Children[0].ObjectId);
            if (task == null)
                return false;
            if (!task.Attributes.TryGetValue("TaskKind_A87C8C5E-18EC-4D2A-B92B-8E596C8F3BDC", out var taskKindAttr) ||
                taskKindAttr.IntValue != 0)
                return false;

            // With a null parent the task gets no context and no inherited access, so
            // AddRootAccess supplies its access. In this path only the task is written; no new
            // workflow or stage objects are created.
            var newTask = CreateTask(task, null, objectSelector, metadata, out var historyItems);
            AddRootAccess(newTask);
            await WriteTaskAsync(newTask, historyItems, objectSelector, objectUpdaterOld, historyItemUpdater);
            // Only the old task is marked with ConvertedTaskId here; the old workflow and stage
            // are left unmarked.
            await UpdateSourceAsync(task, newTask, objectUpdaterOld);
            return true;
        }

        /// <summary>
        /// The old object stays in the database and only gains a pointer to its replacement,
        /// written immediately.
        /// </summary>
        private async Task UpdateSourceAsync(DObject oldTask, DObject newTask, ObjectUpdaterOld objectUpdaterOld)
        {
            oldTask.Attributes["ConvertedTaskId"] = newTask.Id;
            await objectUpdaterOld.UpdateAsync(oldTask);
        }

        /// <summary>
        /// Builds the new task and converts its version children into history snapshots. With a
        /// parent, the task extends the parent's context chain (parent's context plus the parent
        /// id) and copies the parent's inheritable access records. The history items come back
        /// through the out parameter and are written later by WriteTaskAsync.
        /// </summary>
        private DObject CreateTask(DObject task, DObject parent, ObjectSelectorOld objectSelector,
            CachedMetadata metadata, out IEnumerable<DHistoryItem> historyItems)
        {
            var newTask = ConvertToTask(task, metadata);
            newTask.Id = Guid.NewGuid();
            if (parent != null)
            {
                newTask.ParentId = parent.Id;
                newTask.Context.AddRange(parent.Context);
                newTask.Context.Add(parent.Id);
                newTask.Access.AddRange(InheritableAccess(parent));
            }

            // Children are loaded synchronously inside the LINQ chain; only those flagged
            // TaskIsVersion with IntValue 1 become history, and other children are dropped.
            var oldTaskVersions = task.Children
                .Select(x => objectSelector.SelectAsync(x.ObjectId).GetAwaiter().GetResult())
                .Where(x => x != null)
                .Where(x => x.Attributes.TryGetValue("TaskIsVersion_EECBDB6A-E16B-4BE6-B901-AF895301C8BD", out var attr)
                            && attr.IntValue == 1)
                .ToList();
            var historyItemsCollection = new List<DHistoryItem>(oldTaskVersions.Count);
            foreach (var oldTaskVersion in oldTaskVersions)
            {
                var taskVersion = ConvertToTask(oldTaskVersion, metadata);
                // Each snapshot takes the new task's id, parent and context, so the history
                // describes the same object the new task represents.
                taskVersion.Id = newTask.Id;
                taskVersion.ParentId = newTask.ParentId;
                taskVersion.Context.AddRange(newTask.Context);
                var historyItem = new DHistoryItem
                {
                    Id = Guid.NewGuid(),
                    Created = oldTaskVersion.Created,
                    CreatorId = metadata.FixPerson(oldTaskVersion.CreatorId),
                    ObjectId = newTask.Id,
                    Object = taskVersion
                };
                newTask.HistoryItems.Add(historyItem.Id);
                historyItemsCollection.Add(historyItem);
            }

            historyItems = historyItemsCollection;
            // Recorded for UpdateMessagesAsync, which moves chat relations from this old id to the
            // new one.
            _taskMap[task.Id] = newTask.Id;
            return newTask;
        }

        /// <summary>
        /// Writes in bottom-up order: each task is written before its stage, and each stage before
        /// the workflow. Only the old objects get ConvertedTaskId immediately. Stage state is
        /// aggregated from its tasks, and workflow state from its stages' aggregates. Example: a
        /// stage with a done task and an approved task aggregates to workflowCompleted; together
        /// with an empty stage (also completed), the workflow is workflowCompleted too.
        /// </summary>
        private async Task ProcessCommonWorkflowAsync(DObject workflow, CachedMetadata metadata,
            ObjectSelectorOld objectSelector, ObjectUpdaterOld objectUpdaterOld,
            HistoryItemUpdaterOld historyItemUpdater)
        {
            var newWorkflow = ConvertToWorkflow(workflow, metadata);
            await UpdateSourceAsync(workflow, newWorkflow, objectUpdaterOld);
            // Must run before stages are built, because ConvertToStage copies the workflow's
            // inheritable access at that moment.
            AddRootAccess(newWorkflow);
            // Only children of the old stage type are taken; other children of the workflow are
            // ignored.
            var oldStages = workflow.Children
                .Where(x => x.TypeId == metadata.OldStageTypeId)
                .Select(x => objectSelector.SelectAsync(x.ObjectId).GetAwaiter().GetResult())
                .ToList();
            var workflowState = new WorkflowStateAggregator(metadata);
            foreach (var stage in oldStages)
            {
                var newStage = ConvertToStage(stage, newWorkflow, metadata, workflow);
                await UpdateSourceAsync(stage, newStage, objectUpdaterOld);
                var stageState = new WorkflowStateAggregator(metadata);
                var oldTasks = stage.Children
                    .Select(x => objectSelector.SelectAsync(x.ObjectId).GetAwaiter().GetResult())
                    .Where(x => x != null)
                    .ToList();
                foreach (var task in oldTasks)
                {
                    var newTask = CreateTask(task, newStage, objectSelector, metadata, out var historyItems);
                    await UpdateSourceAsync(task, newTask, objectUpdaterOld);
                    // The task's reported state feeds the stage aggregate before the task is
                    // written.
                    stageState.AddState(newTask.GetNextTaskState());
                    await WriteTaskAsync(newTask, historyItems, objectSelector, objectUpdaterOld, historyItemUpdater);
                    newStage.Children.Add(newTask);
                }

                var stageAggregatedState = stageState.GetAggregatedState();
                newStage.Attributes["state"] = stageAggregatedState;
                // Computed after the aggregate state is stored, because GetActualFor reads the
                // state attribute.
                newStage.Attributes["actualFor"] = GetActualFor(newStage, metadata);
                workflowState.AddState(stageAggregatedState);
                await objectUpdaterOld.UpdateAsync(newStage);
                newWorkflow.Children.Add(newStage);
            }

            var workflowAggregatedState = workflowState.GetAggregatedState();
            newWorkflow.Attributes["state"] = workflowAggregatedState;
            newWorkflow.Attributes["actualFor"] = GetActualFor(newWorkflow, metadata);
            await objectUpdaterOld.UpdateAsync(newWorkflow);
        }

        /// <summary>
        /// Returns an empty string when the old title attribute is absent.
        /// </summary>
        public static string GetTaskTitle(INObject obj)
        {
            if (!obj.Attributes.TryGetValue("Title 578C65E3-A95E-44A5-942A-D3FA04956B82", out var attr))
                return string.Empty;
            return (string)attr;
        }

        /// <summary>
        /// Reads the attribute through its indexer and parses its text with the invariant culture;
        /// unparsable text makes int.Parse throw FormatException.
        /// </summary>
        public static int GetInitiatorPosition(INObject obj)
        {
            return int.Parse(obj.Attributes["Initiator CEA10431-5A8C-4F2A-965B-E780A58142B7"].ToString(),
                CultureInfo.InvariantCulture);
        }

        public static int GetExecutorPosition(INObject obj)
        {
            return int.Parse(obj.Attributes["Executor 7620B1D4-B476-4169-8401-6A0C3D3A22F3"].ToString(),
                CultureInfo.InvariantCulture);
        }

        public static string GetTaskDescription(INObject obj)
        {
            if (!obj.Attributes.TryGetValue("Description 6589B3AC-CE5B-43B4-902B-F88A1F396E25", out var attr))
                return string.Empty;
            return (string)attr;
        }

        /// <summary>
        /// Missing deadlines become DateTime.MaxValue rather than null.
        /// </summary>
        public static DateTime GetTaskDeadline(INObject obj)
        {
            if (!obj.Attributes.TryGetValue("TaskDeadlineDate DE08B9D6-59AF-42BE-9DA9-2B327D439A05", out var attr))
                return DateTime.MaxValue;
            return (DateTime)attr;
        }

        /// <summary>
        /// Converts the stored value to long and then narrows it to int before casting to State.
        /// </summary>
        public static State GetTaskState(INObject obj)
        {
            return (State)(int)(long)obj.Attributes["TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22"];
        }

        /// <summary>
        /// Returns an empty list when the attribute is absent, null, or has no array. Otherwise
        /// parsing is deferred until the caller enumerates, so a bad element throws there.
        /// </summary>
        public static IEnumerable<int> GetAuditorPositions(INObject obj)
        {
            if (!obj.Attributes.TryGetValue("TaskByCopyTo 6B50090E-67DD-421E-8169-0BE25EB8F2E7", out var attr))
                return new List<int>();
            if ((object)attr == null)
                return new List<int>();
            if (attr.ArrayValue == null)
                return new List<int>();

            return attr.ArrayValue.Select(a => int.Parse(a, CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// Builds the new task attributes in a fixed order. The state set first is replaced by
        /// noExecutor when the executor is a department, and actualFor is computed after that so it
        /// sees the final state and responsible list. Non-system old attributes are copied last, so
        /// an old key with the same name as one set above overwrites it.
        /// </summary>
        private DObject ConvertToTask(DObject task, CachedMetadata metadata)
        {
            var kind = GetTaskKind(task);
            var taskTypeId = GetTaskTypeId(kind, metadata);
            var res = new DObject {TypeId = taskTypeId, CreatorId = task.CreatorId, Created = task.Created};
            res.Attributes["initiator"] = new[] {GetInitiatorPosition(task)};
            var executor = GetExecutorPosition(task);
            res.Attributes["executor"] = new[] {executor};

            res.Attributes["title"] = GetTaskTitle(task);
            res.Attributes["description"] = GetTaskDescription(task);
            res.Attributes["deadlineDate"] = GetTaskDeadline(task);
            // Stored as a long literal, the same as the stage's autoCompleteParent.
            res.Attributes["autoCompleteParent"] = 1L;
            var signerRole = GetTaskSignerRole(task);
            if (!string.IsNullOrEmpty(signerRole))
                res.Attributes["signingRole"] = signerRole;

            // Auditors are carried over only for plain and agreement tasks; acquaintance tasks
            // drop them.
            if (kind == TaskKind.Task || kind == TaskKind.Agreement)
            {
                var auditorPositions = GetAuditorPositions(task).ToArray();
                if (auditorPositions.Any())
                    res.Attributes["auditors"] = auditorPositions;
            }

            var assignDate = GetTaskDateOfAssignment(task);
            if (assignDate != null)
                res.Attributes["dateOfAssignment"] = assignDate.Value;

            res.Attributes["state"] = GetTaskState(GetTaskState(task), kind, metadata);
            // The dictionary indexer throws KeyNotFoundException when the executor position has no
            // org unit.
            if (metadata.OrgUnits[executor].Kind == OrgUnitKind.Department)
            {
                // A department executor is replaced by the bosses among its child units, and the
                // task is put into noExecutor.
                res.Attributes["responsible"] = GetBosses(executor, metadata);
                res.Attributes["state"] = metadata.NoExecutorStateId;
            }

            res.Attributes["actualFor"] = GetActualFor(res, metadata);

            var completedDate = GetTaskDateOfCompletion(task);
            if (completedDate != null)
                res.Attributes["dateOfCompletion"] = completedDate.Value;

            foreach (var attr in task.Attributes)
            {
                if (!_taskSystemAttributes.Contains(attr.Key))
                    res.Attributes[attr.Key] = attr.Value;
            }

            // Only approval relations carry over, each as a new approvalRequest relation with a
            // fresh id but the same target and version. Other relation types are not copied.
            foreach (var relation in task.Relations)
            {
                if (relation.Type == RelationType.Approval)
                {
                    var approvalRequestCommentRelation = new DRelation
                    {
                        Id = Guid.NewGuid(),
                        TargetId = relation.TargetId,
                        Type = RelationType.ApprovalRequest,
                        VersionId = relation.VersionId
                    };
                    res.Relations.Add(approvalRequestCommentRelation);
                }
            }

            return res;
        }

        /// <summary>
        /// Lists the positions the object is currently relevant to, based on its state. Example:
        /// assigned with initiator [3] and executor [8] and no responsible gives [3, 8]. Duplicates
        /// are kept, and states not checked here, such as done, give an empty array.
        /// </summary>
        private int[] GetActualFor(DObject task, CachedMetadata metadata)
        {
            var actualFor = new List<int>();
            if (!task.Attributes.ContainsKey("state"))
                return new int[0];
            var state = task.Attributes["state"].GuidValue;
            if (state == metadata.AssignedStateId)
            {
                actualFor.AddRange(GetPositions(task, "initiator"));
                actualFor.AddRange(GetPositions(task, "executor"));
                actualFor.AddRange(GetPositions(task, "responsible"));
            }

            if (state == metadata.InProgressStateId)
            {
                actualFor.AddRange(GetPositions(task, "initiator"));
                actualFor.AddRange(GetPositions(task, "executor"));
            }

            if (state == metadata.OnValidationStateId)
            {
                actualFor.AddRange(GetPositions(task, "initiator"));
            }

            if (state == metadata.WorkflowRunningStateId)
            {
                actualFor.AddRange(GetPositions(task, "initiator"));
            }

            if (state == metadata.NoExecutorStateId)
            {
                actualFor.AddRange(GetPositions(task, "initiator"));
                actualFor.AddRange(GetPositions(task, "executor"));
                actualFor.AddRange(GetPositions(task, "responsible"));
            }

            return actualFor.ToArray();
        }

        /// <summary>
        /// Returns an empty array when the attribute is missing or holds no int array.
        /// </summary>
        private int[] GetPositions(DObject task, string attrName)
        {
            if (task.Attributes.TryGetValue(attrName, out var attr))
            {
                var positions = attr.ArrayIntValue;
                if (positions != null)
                    return positions;
            }

            return new int[0];
        }

        /// <summary>
        /// Collects the children of the executor's unit that exist in OrgUnits and are marked as
        /// boss. Example: children [11, 12], where only 12 is a boss, gives [12].
        /// </summary>
        private int[] GetBosses(int executorPosition, CachedMetadata metadata)
        {
            var res = new List<int>();
            foreach (var child in metadata.OrgUnits[executorPosition].Children)
            {
                if (metadata.OrgUnits.TryGetValue(child, out var childUnit) && childUnit.IsBoss)
                    res.Add(child);
            }

            return res.ToArray();
        }

        /// <summary>
        /// Maps each kind to its new task type; any undefined kind value throws.
        /// </summary>
        private int GetTaskTypeId(TaskKind kind, CachedMetadata metadata)
        {
            switch (kind)
            {
                case TaskKind.Task:
                    return metadata.SimpleTaskTypeId;
                case TaskKind.Agreement:
                    return metadata.ApprovalTaskTypeId;
                case TaskKind.Acquaintance:
                    return metadata.ToReadTaskTypeId;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Falls back to the description when the old title is missing or empty, so a workflow
        /// titled only by description keeps readable text.
        /// </summary>
        private DObject ConvertToWorkflow(DObject workflow, CachedMetadata metadata)
        {
            var res = new DObject
            {
                Id = Guid.NewGuid(),
                TypeId = metadata.CommonWorkflowTypeId,
                CreatorId = workflow.CreatorId,
                Created = workflow.Created
            };
            res.Attributes["initiator"] = new[] {GetInitiatorPosition(workflow)};
            var title = GetTaskTitle(workflow);
            if (string.IsNullOrEmpty(title))
                title = GetTaskDescription(workflow);
            res.Attributes["title"] = title;
            return res;
        }

        /// <summary>
        /// Missing order becomes 0; present values are parsed with the current culture.
        /// </summary>
        public static int GetTaskStageOrder(INObject obj)
        {
            if (!obj.Attributes.TryGetValue("Order F06F94A0-2C3B-4C0C-B900-4AE422F2FAC7", out var attr))
                return 0;
            return int.Parse(attr.ToString(), CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The initiator comes from the old workflow, not the stage. Context and inheritable access
        /// are inherited from the new workflow in the same way CreateTask inherits from a parent.
        /// </summary>
        private DObject ConvertToStage(DObject stage, DObject parent, CachedMetadata metadata, DObject workflow)
        {
            var res = new DObject
            {
                Id = Guid.NewGuid(),
                TypeId = metadata.CommonStageTypeId,
                CreatorId = stage.CreatorId,
                Created = stage.Created,
                ParentId = parent.Id
            };

            res.Context.AddRange(parent.Context);
            res.Context.Add(parent.Id);
            res.Access.AddRange(InheritableAccess(parent));
            res.Attributes["initiator"] = new[] {GetInitiatorPosition(workflow)};
            // Stored as long, widened from the parsed int.
            res.Attributes["order"] = (long)GetTaskStageOrder(stage);
            res.Attributes["autoCompleteParent"] = 1L;
            return res;
        }

        /// <summary>
        /// Writes the task first, then back relations on its targets, then its history rows.
        /// </summary>
        private async Task WriteTaskAsync(
            DObject task,
            IEnumerable<DHistoryItem> historyItems,
            ObjectSelectorOld objectSelector,
            ObjectUpdaterOld objectUpdaterOld,
            HistoryItemUpdaterOld historyItemUpdater)
        {
            await objectUpdaterOld.UpdateAsync(task);
            await AddBackRelationsAsync(task, objectSelector, objectUpdaterOld);
            foreach (var historyItem in historyItems)
            {
                await historyItemUpdater.UpdateAsync(historyItem);
            }
        }

        /// <summary>
        /// Only records whose access is marked inheritable pass down to child objects.
        /// </summary>
        private static IReadOnlyList<AccessRecord> InheritableAccess(INObject obj)
        {
            return obj.Access.Where(a => a.Access.IsInheritable).ToList();
        }

        /// <summary>
        /// Maps the old state by kind. InputControl, Canceled and Assigned map the same way for
        /// every kind. Example: an agreement in Completed maps to approved, and an acquaintance in
        /// OnWork maps to read. Any combination not listed throws NotSupportedException.
        /// </summary>
        private Guid GetTaskState(State state, TaskKind kind, CachedMetadata metadata)
        {
            if (state == State.InputControl)
                return SystemStates.NONE_STATE_ID;

            if (state == State.Canceled)
                return SystemStates.TASK_REVOKED_STATE_ID;

            if (state == State.Assigned)
                return metadata.AssignedStateId;

            if (kind == TaskKind.Task)
            {
                if (state == State.OnWork)
                    return metadata.InProgressStateId;

                if (state == State.OnAgreement)
                    return metadata.OnValidationStateId;

                if (state == State.Completed)
                    return metadata.DoneStateId;
            }

            if (kind == TaskKind.Agreement)
            {
                if (state == State.OnWork)
                    return metadata.InProgressStateId;

                if (state == State.OnAgreement || state == State.Completed)
                    return metadata.ApprovedStateId;
            }

            if (kind == TaskKind.Acquaintance)
            {
                if (state == State.OnWork || state == State.OnAgreement || state == State.Completed)
                    return metadata.ReadStateId;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Marks all three old types deleted, raises the metadata version by one and saves; a
        /// missing type name makes First throw before anything is saved.
        /// </summary>
        private async Task DeleteOldTypesAsync(DMetadata metadata, MetadataUpdater metadataUpdater)
        {
            metadata.Types.First(x => x.Name == TASK_WORKFLOW).IsDeleted = true;
            metadata.Types.First(x => x.Name == TASK_STAGE).IsDeleted = true;
            metadata.Types.First(x => x.Name == TASK).IsDeleted = true;
            metadata.Version++;
            await metadataUpdater.UpdateAsync(metadata);
        }

        /// <summary>
        /// A missing attribute or one without an integer value counts as a plain task.
        /// </summary>
        private static TaskKind GetTaskKind(INObject obj)
        {
            if (!obj.Attributes.TryGetValue("TaskKind_A87C8C5E-18EC-4D2A-B92B-8E596C8F3BDC", out var attr) ||
                !attr.IntValue.HasValue)
                return TaskKind.Task;
            return (TaskKind)(int)attr.IntValue.Value;
        }

        /// <summary>
        /// Null when the attribute is absent; otherwise whatever DateValue holds.
        /// </summary>
        public static DateTime? GetTaskDateOfAssignment(INObject obj)
        {
            if (!obj.Attributes.TryGetValue("DateOfAssignment B8A06EEF-8572-4875-B02D-BA3D37C31BDD", out var attr))
                return null;
            return attr.DateValue;
        }

        public static DateTime? GetTaskDateOfCompletion(INObject obj)
        {
            if (!obj.Attributes.TryGetValue("DateOfCompletion_C8FEC8EC-B9DD-4231-A46F-DCD2D0A3D082", out var attr))
                return null;
            return attr.DateValue;
        }

        /// <summary>
        /// Null when absent; ConvertToTask skips both null and empty values.
        /// </summary>
        public static string GetTaskSignerRole(INObject obj)
        {
            if (!obj.Attributes.TryGetValue("ExecutorRole B9628414-E52A-483A-98B0-58C11ED1756B", out var attr))
                return null;
            return attr.StrValue;
        }

        /// <summary>
        /// Gives each existing target a reverse relation with the same relation id pointing at the
        /// new task. Missing targets are skipped. Each target is saved once per relation, so a
        /// target linked twice is saved twice.
        /// </summary>
        private async Task AddBackRelationsAsync(DObject task, ObjectSelectorOld objectSelector,
            ObjectUpdaterOld objectUpdaterOld)
        {
            foreach (var relation in task.Relations)
            {
                var obj = await objectSelector.SelectAsync(relation.TargetId);
                if (obj != null)
                {
                    var backRelation = new DRelation
                    {
                        Id = relation.Id,
                        TargetId = task.Id,
                        Type = relation.Type,
                        VersionId = relation.VersionId
                    };
                    obj.Relations.Add(backRelation);

                    await objectUpdaterOld.UpdateAsync(obj);
                }
            }
        }

        /// <summary>
        /// Filters the enumerated objects by type and skips ids already in _processed. An id is
        /// recorded only after its processing finishes, so an object whose processing throws is not
        /// recorded.
        /// </summary>
        private static async Task TraverseAsync(ObjectsAllSelectorLimitOld selector, int typeIdToProcess,
            Func<DObject, Task> process, IObjectsGuidsSelector guidsSeletor)
        {
            foreach (var obj in selector.EnumerateToUpdate(guidsSeletor, CancellationToken.None, 10000)
                         .Where(x => x.TypeId == typeIdToProcess))
            {
                if (!_processed.Contains(obj.Id))
                {
                    await process(obj);
                    _processed.Add(obj.Id);
                }
            }
        }

        /// <summary>
        /// Adds an access record whose object id is the object's own id; tasks without a parent and
        /// new workflows rely on it, since nothing is inherited for them.
        /// </summary>
        private void AddRootAccess(DObject obj)
        {
            obj.Access.Add(new AccessRecord(0, 0, obj.Id,
                new DataClasses.Access(
                    (AccessLevel)215,
                    DateTime.MaxValue, (AccessInheritance)1, AccessType.Allow, null)));
        }
    }
}
