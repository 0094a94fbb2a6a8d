/*
 * Migrates old task objects into the new workflow, stage and task types, and moves chat relations
 * over to the new ids. UpdateMainAsync flags the three old types as deleted, caches the state and
 * type ids, and then walks every object of the old workflow type. A workflow that holds one stage
 * holding one plain task becomes a single standalone task. Any other workflow is rebuilt as a new
 * workflow with converted stages and tasks, and their states are rolled up from the bottom.
 * Old-to-new task ids collect in an instance map that UpdateMessagesAsync reads, so
 * UpdateMessagesAsync must run on the same instance after UpdateMainAsync.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20190715 : DatabaseUpdateScript
    {
        /// <summary>
        /// Metadata type names of the old task hierarchy. DeleteOldTypesAsync and CachedMetadata
        /// look these up with First, which throws if a name is absent.
        /// </summary>
        public const string TASK = "Task";
        public const string TASK_STAGE = "Task_Stage";
        public const string TASK_WORKFLOW = "Task_Workflow";

        /// <summary>
        /// Maps each old task id to its new task id. CreateTask fills it and UpdateMessagesAsync
        /// reads it. Workflows and stages are never added, so only task chat relations are moved.
        /// </summary>
        private readonly Dictionary<Guid, Guid> _taskMap = new Dictionary<Guid, Guid>();
        /// <summary>
        /// Old attribute keys that ConvertToTask turns into named attributes. Every other key of an
        /// old task is copied as it is.
        /// </summary>
        private readonly HashSet<string> _taskSystemAttributes = new HashSet<string>(OldSystemAttributes.GetTaskSystemAttributes());
        /// <summary>
        /// Static, so it is shared by every instance and lives as long as the process. A workflow
        /// id recorded here is skipped by any later traversal in the same process.
        /// </summary>
        private static readonly HashSet<Guid> _processed = new HashSet<Guid>();

        public override int PragmaToVersion { get { return 20190715; } }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            // Selectors read through the pooled view, while the updaters write through the
            // connection itself.
            var connectionPool = connection.AsConnectionPool();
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
                // The old types are flagged and saved before the cache is built from the same
                // metadata object. They are only marked IsDeleted, so CachedMetadata can still
                // find them by name.
                var metadata = await metadataSelector.SelectAsync();
                await DeleteOldTypesAsync(metadata, metadataUpdater);
                // Org units are keyed by their Id, and ToDictionary throws if two units share one.
                // ConvertToTask and GetBosses look positions up in this dictionary.
                var orgUnits = (await orgUnitSelector.SelectAsync()).ToDictionary(x => x.Id);
                var people = await peopleSelector.SelectAsync();
                var cached = new CachedMetadata(metadata, people, orgUnits);

                // Only old workflows are traversed. Stages and tasks are reached through each
                // workflow's Children, so an old task that sits under no workflow is not converted
                // here.
                await TraverseAsync(objectSelectorLimit, cached.OldWorkflowTypeId, x => ProcessWorkflowAsync(x, cached, objectSelector, objectUpdater, historyItemUpdater), guidsSelector);
            }
        }

        public override async Task UpdateMessagesAsync(SQLiteConnection connection, SQLiteConnection messagesConnection)
        {
            using (var chatRelationReplacer = new ChatRelationReplacer(messagesConnection))
            {
                // Runs one UPDATE for each converted task. The map is empty unless UpdateMainAsync
                // already ran on this instance, and then nothing changes.
                foreach (var replace in _taskMap)
                {
                    await chatRelationReplacer.ReplaceAsync(replace.Key, replace.Value);
                }
            }
        }

        private async Task ProcessWorkflowAsync(DObject workflow, CachedMetadata metadata, ObjectSelectorOld objectSelector, ObjectUpdaterOld objectUpdaterOld, HistoryItemUpdaterOld historyItemUpdater)
        {
            // The simple path is tried first. When its shape check fails, nothing has been written
            // yet, so the common path can start from scratch.
            if (await TryProcessSimpleTaskWorkflowAsync(workflow, metadata, objectSelector, objectUpdaterOld, historyItemUpdater)) return;
            await ProcessCommonWorkflowAsync(workflow, metadata, objectSelector, objectUpdaterOld, historyItemUpdater);
        }

        private async Task<bool> TryProcessSimpleTaskWorkflowAsync(DObject workflow, CachedMetadata metadata, ObjectSelectorOld objectSelector, ObjectUpdaterOld objectUpdaterOld, HistoryItemUpdaterOld historyItemUpdater)
        {
            // The shape check requires exactly one stage child, then exactly one task child of
            // that stage, and a TaskKind attribute equal to 0. A missing or null kind also fails
            // the check, because a null IntValue is not equal to 0.
            if (workflow.Children.Count != 1) return false;
            var stage = await objectSelector.SelectAsync(workflow.Children[0].ObjectId);
            if (stage.Children.Count != 1) return false;
            var task = await objectSelector.SelectAsync(stage.Children[0].ObjectId);
            if (task == null) return false;
            DValue kind;
            if (!task.Attributes.TryGetValue("TaskKind_A87C8C5E-18EC-4D2A-B92B-8E596C8F3BDC", out kind) || kind.IntValue != 0)
                return false;
            IEnumerable<DHistoryItem> historyItems;
            // A null parent gives a standalone task with no ParentId, no context and no inherited
            // access, so root access is added right after.
            var newTask = CreateTask(task, null, objectSelector, metadata, out historyItems);
            AddRootAccess(newTask);
            // The new task and its history are written before the old task is stamped. In this
            // path the old workflow and stage are left without ConvertedTaskId.
            await WriteTaskAsync(newTask, historyItems, objectSelector, objectUpdaterOld, historyItemUpdater);
            await UpdateSourceAsync(task, newTask, objectUpdaterOld);
            return true;
        }

        /// <summary>
        /// Stamps the old object with the id of its replacement and saves it. It is used for old
        /// workflows and stages too, although the key says task.
        /// </summary>
        private async Task UpdateSourceAsync(DObject oldTask, DObject newTask, ObjectUpdaterOld objectUpdaterOld)
        {
            oldTask.Attributes["ConvertedTaskId"] = newTask.Id;
            await objectUpdaterOld.UpdateAsync(oldTask);
        }

        /// <summary>
        /// Builds the new task and its history but writes nothing. The caller must pass the
        /// returned history items to WriteTaskAsync. With a parent, Context becomes the parent's
        /// context followed by the parent's id, and only the parent's inheritable access records
        /// are added.
        /// </summary>
        private DObject CreateTask(DObject task, DObject parent, ObjectSelectorOld objectSelector, CachedMetadata metadata, out IEnumerable<DHistoryItem> historyItems)
        {
            var newTask = ConvertToTask(task, metadata);
            // The id is assigned after conversion and before the version snapshots are built,
            // because each snapshot reuses it.
            newTask.Id = Guid.NewGuid();

            if (parent != null)
            {
                newTask.ParentId = parent.Id;
                newTask.Context.AddRange(parent.Context);
                newTask.Context.Add(parent.Id);
                newTask.Access.AddRange(InheritableAccess(parent));
            }

            // Loads every child of the old task, blocking on each async select. Missing children
            // are dropped, and only children whose TaskIsVersion attribute equals 1 are kept as
            // versions.
            var taskVersions = task.Children
                .Select(x => objectSelector.SelectAsync(x.ObjectId).GetAwaiter().GetResult())
                .Where(x => x != null)
                .Where(x => x.Attributes.TryGetValue("TaskIsVersion_EECBDB6A-E16B-4BE6-B901-AF895301C8BD", out DValue a) && a.IntValue == 1)
                .ToList();

            var completionHistory = new List<DHistoryItem>(taskVersions.Count);
            foreach (var taskVersion in taskVersions)
            {
                // Each version is converted with the same rules as the task itself, so it also
                // needs Initiator, Executor and TaskState attributes. It shares the new task's id,
                // parent and context, which makes it a snapshot of the same object.
                var completion = ConvertToTask(taskVersion, metadata);
                completion.Id = newTask.Id;
                completion.ParentId = newTask.ParentId;
                completion.Context.AddRange(newTask.Context);

                var item = new DHistoryItem
                {
                    Id = Guid.NewGuid(),
                    Created = taskVersion.Created,
                    CreatorId = metadata.FixPerson(taskVersion.CreatorId),
                    ObjectId = newTask.Id,
                    Object = completion
                };
                newTask.HistoryItems.Add(item.Id);
                completionHistory.Add(item);
            }

            historyItems = completionHistory;
            // Set by indexer, so converting the same old task twice keeps only the latest new id.
            _taskMap[task.Id] = newTask.Id;
            return newTask;
        }

        private async Task ProcessCommonWorkflowAsync(DObject workflow, CachedMetadata metadata, ObjectSelectorOld objectSelector, ObjectUpdaterOld objectUpdaterOld, HistoryItemUpdaterOld historyItemUpdater)
        {
            // The new workflow gets a fresh id, and the old workflow is stamped with it at once,
            // before any stage is converted.
            var newWorkflow = ConvertToWorkflow(workflow, metadata);
            await UpdateSourceAsync(workflow, newWorkflow, objectUpdaterOld);

            // Only the workflow receives root access. Stages inherit the workflow's inheritable
            // records, and tasks inherit the stage's.
            AddRootAccess(newWorkflow);
            // Only children of the old stage type are taken. Other children of the workflow are
            // ignored.
            var stages = workflow.Children
                .Where(x => x.TypeId == metadata.OldStageTypeId)
                .Select(x => objectSelector.SelectAsync(x.ObjectId).GetAwaiter().GetResult())
                .ToList();

            var workflowState = new WorkflowStateAggregator(metadata);
            foreach (var stage in stages)
            {
                var newStage = ConvertToStage(stage, newWorkflow, metadata, workflow);
                await UpdateSourceAsync(stage, newStage, objectUpdaterOld);
                // Each stage gets its own aggregator, built only from the states of its own tasks.
                var stageState = new WorkflowStateAggregator(metadata);

                var tasks = stage.Children
                    .Select(x => objectSelector.SelectAsync(x.ObjectId).GetAwaiter().GetResult())
                    .Where(x => x != null)
                    .ToList();

                // Each task is written before it is recorded among the stage's children. The stage
                // itself is written only after all of its tasks.
                foreach (var task in tasks)
                {
                    IEnumerable<DHistoryItem> historyItems;
                    var newTask = CreateTask(task, newStage, objectSelector, metadata, out historyItems);
                    await UpdateSourceAsync(task, newTask, objectUpdaterOld);

                    // Feeds the stage aggregator with the state that GetNextTaskState returns for
                    // the new task.
                    stageState.AddState(newTask.GetNextTaskState());
                    await WriteTaskAsync(newTask, historyItems, objectSelector, objectUpdaterOld, historyItemUpdater);
                    DataClassesExtensions.Add(newStage.Children, newTask);
                }

                // A stage's rolled-up state is WorkflowCompleted, WorkflowRunning or NONE. The
                // workflow aggregator counts WorkflowCompleted as a completion state. A stage with
                // no tasks rolls up to WorkflowCompleted.
                var stageStateId = stageState.GetAggregatedState();
                newStage.Attributes["state"] = stageStateId;
                // Needs the state set on the line above. For a stage, only its initiator can be
                // added.
                newStage.Attributes["actualFor"] = GetActualFor(newStage, metadata);
                workflowState.AddState(stageStateId);
                await objectUpdaterOld.UpdateAsync(newStage);
                DataClassesExtensions.Add(newWorkflow.Children, newStage);
            }

            // Example: one stage completed and one stage running gives WorkflowRunning. All stages
            // completed gives WorkflowCompleted.
            var workflowStateId = workflowState.GetAggregatedState();
            newWorkflow.Attributes["state"] = workflowStateId;
            newWorkflow.Attributes["actualFor"] = GetActualFor(newWorkflow, metadata);
            // The workflow is written last, once its state, actualFor and full list of children
            // are known.
            await objectUpdaterOld.UpdateAsync(newWorkflow);
        }

        /// <summary>
        /// Old attribute keys are a name followed by a GUID. A missing title gives an empty string.
        /// </summary>
        public static string GetTaskTitle(INObject obj)
        {
            return obj.Attributes.TryGetValue("Title 578C65E3-A95E-44A5-942A-D3FA04956B82", out DValue a) ? (string)a : string.Empty;
        }

        /// <summary>
        /// Throws if the Initiator attribute is missing or is not an integer in invariant culture.
        /// Every converted task, workflow and stage depends on it.
        /// </summary>
        public static int GetInitiatorPosition(INObject obj)
        {
            return int.Parse(obj.Attributes["Initiator CEA10431-5A8C-4F2A-965B-E780A58142B7"].ToString(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Throws if the Executor attribute is missing. ConvertToTask then also requires the
        /// position to exist in the org unit dictionary.
        /// </summary>
        public static int GetExecutorPosition(INObject obj)
        {
            return int.Parse(obj.Attributes["Executor 7620B1D4-B476-4169-8401-6A0C3D3A22F3"].ToString(), CultureInfo.InvariantCulture);
        }

        public static string GetTaskDescription(INObject obj)
        {
            return obj.Attributes.TryGetValue("Description 6589B3AC-CE5B-43B4-902B-F88A1F396E25", out DValue a) ? (string)a : string.Empty;
        }

        public static DateTime GetTaskDeadline(INObject obj)
        {
            // A task with no deadline gets DateTime.MaxValue.
            return obj.Attributes.TryGetValue("TaskDeadlineDate DE08B9D6-59AF-42BE-9DA9-2B327D439A05", out DValue a) ? (DateTime)a : DateTime.MaxValue;
        }

        public static State GetTaskState(INObject obj)
        {
            // Throws if the attribute is missing. The value is read as a long and cast to State.
            return (State)(long)obj.Attributes["TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22"];
        }

        /// <summary>
        /// A missing attribute, a null value or a null array all give an empty list.
        /// </summary>
        public static IEnumerable<int> GetAuditorPositions(INObject obj)
        {
            DValue attr;
            if (!obj.Attributes.TryGetValue("TaskByCopyTo 6B50090E-67DD-421E-8169-0BE25EB8F2E7", out attr))
                return new List<int>();
            if (attr == null)
                return new List<int>();
            if (attr.ArrayValue == null)
                return new List<int>();
            // This is lazy, so each string is parsed with the current culture only when
            // ConvertToTask enumerates the result.
            return attr.ArrayValue.Select(a => int.Parse(a, CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// These are the values stored in the old TaskKind attribute. Any other value makes
        /// GetTaskTypeId throw.
        /// </summary>
        private enum TaskKind
        {
            Task = 0,
            Agreement = 1,
            Acquaintance = 2,
        }

        /// <summary>
        /// Maps an old task or version to the new attribute layout. The new type depends on the
        /// kind: Task becomes a simple task, Agreement an approval task and Acquaintance a to-read
        /// task.
        /// </summary>
        private DObject ConvertToTask(DObject task, CachedMetadata metadata)
        {
            var kind = GetTaskKind(task);
            var typeId = GetTaskTypeId(kind, metadata);
            var newTask = new DObject { TypeId = typeId, CreatorId = task.CreatorId, Created = task.Created };
            newTask.Attributes["initiator"] = new[] { GetInitiatorPosition(task) };
            var executor = GetExecutorPosition(task);
            newTask.Attributes["executor"] = new[] { executor };
            newTask.Attributes["title"] = GetTaskTitle(task);
            newTask.Attributes["description"] = GetTaskDescription(task);
            newTask.Attributes["deadlineDate"] = GetTaskDeadline(task);
            // Stored as a long, as the stage does too.
            newTask.Attributes["autoCompleteParent"] = 1L;

            var signingRole = GetTaskSignerRole(task);
            // An empty or missing role is left out rather than stored.
            if (!string.IsNullOrEmpty(signingRole))
                newTask.Attributes["signingRole"] = signingRole;

            // Auditors are carried over only for Task and Agreement kinds, and only when at least
            // one is listed.
            if (kind == TaskKind.Task || kind == TaskKind.Agreement)
            {
                var auditors = GetAuditorPositions(task).ToArray();
                if (auditors.Any())
                    newTask.Attributes["auditors"] = auditors;
            }

            var dateOfAssignment = GetTaskDateOfAssignment(task);
            if (dateOfAssignment.HasValue)
                newTask.Attributes["dateOfAssignment"] = dateOfAssignment.Value;

            // Gets the state mapped from the old state and kind. It throws NotSupportedException
            // for a pair with no mapping.
            newTask.Attributes["state"] = GetTaskState(GetTaskState(task), kind, metadata);
            // An executor position that is a department overrides the mapped state with
            // NoExecutor, whatever the old state was, and its boss positions become responsible.
            // An executor missing from the dictionary throws.
            if (metadata.OrgUnits[executor].Kind == OrgUnitKind.Department) // old OrgUnitKind.OrgUnit
            {
                newTask.Attributes["responsible"] = GetBosses(executor, metadata);
                newTask.Attributes["state"] = metadata.NoExecutorStateId;
            }
            // Computed after the department override, so actualFor reflects the final state.
            newTask.Attributes["actualFor"] = GetActualFor(newTask, metadata);

            var dateOfCompletion = GetTaskDateOfCompletion(task);
            if (dateOfCompletion.HasValue)
                newTask.Attributes["dateOfCompletion"] = dateOfCompletion.Value;

            // Copied after all named attributes. If an old non-system key matches a new name such
            // as "title" or "state", the old value overwrites the new one.
            foreach (var attr in task.Attributes)
            {
                if (!_taskSystemAttributes.Contains(attr.Key))
                    newTask.Attributes[attr.Key] = attr.Value;
            }

            // Only initiator attachment relations move over, each with a new id and the same
            // target and version. Other relations are dropped.
            foreach (var relation in task.Relations)
            {
                if (relation.Type != RelationType.TaskInitiatorAttachments) // old RelationType.AttachmentsFileSnapshot
                    continue;
                var newRelation = new DRelation
                {
                    Id = Guid.NewGuid(),
                    TargetId = relation.TargetId,
                    Type = RelationType.TaskAttachments, // old RelationType.AttachmentsFile
                    VersionId = relation.VersionId
                };
                newTask.Relations.Add(newRelation);
            }

            return newTask;
        }

        /// <summary>
        /// Lists the positions for which an object counts as actual in its state. Example: state
        /// Assigned, initiator [5], executor [7] and no responsible gives [5, 7]. Repeated
        /// positions are kept. Done, approved, read, completed, revoked and NONE add nothing, and
        /// neither does an object without a state.
        /// </summary>
        private int[] GetActualFor(DObject task, CachedMetadata metadata)
        {
            var actualFor = new List<int>();
            if (!task.Attributes.ContainsKey("state")) return new int[0];
            // The state attribute must hold a Guid. ConvertToTask and ProcessCommonWorkflowAsync
            // both store Guids there.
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
        /// Returns the attribute as an int array. A missing or non-array attribute gives an empty
        /// array.
        /// </summary>
        private int[] GetPositions(DObject task, string attrName)
        {
            DValue attr;
            if (task.Attributes.TryGetValue(attrName, out attr))
            {
                var intValue = attr.ArrayIntValue;
                if (intValue != null)
                    return intValue;
            }
            return new int[0];
        }

        /// <summary>
        /// Collects the children of the executor's org unit that are bosses. Example: unit 10 with
        /// children [11, 12, 13], where only 12 is a boss, gives [12]. Children missing from the
        /// dictionary are skipped.
        /// </summary>
        private int[] GetBosses(int executorPosition, CachedMetadata metadata)
        {
            var bosses = new List<int>();
            var executor = metadata.OrgUnits[executorPosition];
            foreach (var childPosition in executor.Children)
            {
                DOrganisationUnit child;
                if (metadata.OrgUnits.TryGetValue(childPosition, out child))
                {
                    if (child.IsBoss)
                        bosses.Add(childPosition);
                }
            }
            return bosses.ToArray();
        }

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
                    // A kind outside the enum, such as 3, throws here and stops the conversion.
                    throw new NotSupportedException();
            }
        }

        private DObject ConvertToWorkflow(DObject workflow, CachedMetadata metadata)
        {
            // The workflow gets a fresh id and keeps the old creator and creation time. Its state
            // and actualFor are set later by ProcessCommonWorkflowAsync.
            var newWorkflow = new DObject
            {
                Id = Guid.NewGuid(),
                TypeId = metadata.CommonWorkflowTypeId,
                CreatorId = workflow.CreatorId,
                Created = workflow.Created
            };
            newWorkflow.Attributes["initiator"] = new[] { GetInitiatorPosition(workflow) };
            var title = GetTaskTitle(workflow);
            // An empty or missing title falls back to the description.
            if (string.IsNullOrEmpty(title))
                title = GetTaskDescription(workflow);
            newWorkflow.Attributes["title"] = title;
            return newWorkflow;
        }

        public static int GetTaskStageOrder(INObject obj)
        {
            // A missing Order gives 0. A present value is parsed with the current culture.
            return obj.Attributes.TryGetValue("Order F06F94A0-2C3B-4C0C-B900-4AE422F2FAC7", out DValue a) ? int.Parse(a.ToString(), CultureInfo.CurrentCulture) : 0;
        }

        /// <summary>
        /// The stage is placed under the new workflow and copies its context and inheritable
        /// access. Its initiator comes from the old workflow, not from the old stage.
        /// </summary>
        private DObject ConvertToStage(DObject stage, DObject parent, CachedMetadata metadata, DObject workflow)
        {
            var newStage = new DObject
            {
                Id = Guid.NewGuid(),
                TypeId = metadata.CommonStageTypeId,
                CreatorId = stage.CreatorId,
                Created = stage.Created,
                ParentId = parent.Id
            };
            newStage.Context.AddRange(parent.Context);
            newStage.Context.Add(parent.Id);
            newStage.Access.AddRange(InheritableAccess(parent));
            newStage.Attributes["initiator"] = new[] { GetInitiatorPosition(workflow) };
            newStage.Attributes["order"] = (long)GetTaskStageOrder(stage);
            newStage.Attributes["autoCompleteParent"] = 1L;

            return newStage;
        }

        /// <summary>
        /// Saves the task, then adds a mirror relation on each related object, then saves the
        /// history items. The history items refer to the task by id.
        /// </summary>
        private async Task WriteTaskAsync(DObject task, IEnumerable<DHistoryItem> historyItems, ObjectSelectorOld objectSelector, ObjectUpdaterOld objectUpdaterOld, HistoryItemUpdaterOld historyItemUpdater)
        {
            await objectUpdaterOld.UpdateAsync(task);
            await AddBackRelationsAsync(task, objectSelector, objectUpdaterOld);

            foreach (var historyItem in historyItems)
            {
                await historyItemUpdater.UpdateAsync(historyItem);
            }
        }

        /// <summary>
        /// Only records that are marked inheritable pass to a child.
        /// </summary>
        private static IReadOnlyList<AccessRecord> InheritableAccess(INObject obj)
        {
            return obj.Access.Where(a => a.Access.IsInheritable).ToList();
        }

        /// <summary>
        /// Plain Task keeps its distinct in-progress, validation and done states. Agreement folds
        /// validation and completion into Approved. Acquaintance folds every active and completed
        /// state into Read. Example: an Agreement on validation maps to ApprovedStateId.
        /// </summary>
        private Guid GetTaskState(State state, TaskKind kind, CachedMetadata metadata)
        {
            if (state == State.None) // old State.Created (0: not assigned yet)
                return SystemStates.NONE_STATE_ID;
            if (state == State.Revoked)
                return SystemStates.TASK_REVOKED_STATE_ID;
            if (state == State.Assigned)
                return metadata.AssignedStateId;
            if (kind == TaskKind.Task)
            {
                if (state == State.InProgress)
                    return metadata.InProgressStateId;
                if (state == State.OnValidation)
                    return metadata.OnValidationStateId;
                if (state == State.Completed) // old State.Done
                    return metadata.DoneStateId;
            }
            if (kind == TaskKind.Agreement)
            {
                if (state == State.InProgress)
                    return metadata.InProgressStateId;
                if (state == State.OnValidation || state == State.Completed) // old State.Done
                    return metadata.ApprovedStateId;
            }
            if (kind == TaskKind.Acquaintance)
            {
                if (state == State.InProgress || state == State.OnValidation || state == State.Completed) // old State.Done
                    return metadata.ReadStateId;
            }
            // This is reached by any state not matched above for the given kind.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Flags the old workflow, stage and task types as deleted, raises the metadata version by
        /// one and saves it. First throws if any of the three types is absent.
        /// </summary>
        private async Task DeleteOldTypesAsync(DMetadata metadata, MetadataUpdater metadataUpdater)
        {
            var oldWorkflowType = metadata.Types.First(x => x.Name == TASK_WORKFLOW);
            oldWorkflowType.IsDeleted = true;
            var oldStageType = metadata.Types.First(x => x.Name == TASK_STAGE);
            oldStageType.IsDeleted = true;
            var oldTaskType = metadata.Types.First(x => x.Name == TASK);
            oldTaskType.IsDeleted = true;
            metadata.Version++;
            await metadataUpdater.UpdateAsync(metadata);
        }

        private static TaskKind GetTaskKind(INObject obj)
        {
            // A missing or null TaskKind is treated as 0, which is Task.
            var kind = obj.Attributes.TryGetValue("TaskKind_A87C8C5E-18EC-4D2A-B92B-8E596C8F3BDC", out DValue a) && a.IntValue.HasValue
                ? (int)a.IntValue.Value
                : 0;
            return (TaskKind)kind;
        }

        public static DateTime? GetTaskDateOfAssignment(INObject obj)
        {
            // This is null when the attribute is missing or holds no date. The same applies to the
            // completion date below.
            return obj.Attributes.TryGetValue("DateOfAssignment B8A06EEF-8572-4875-B02D-BA3D37C31BDD", out DValue a) ? a.DateValue : null;
        }

        public static DateTime? GetTaskDateOfCompletion(INObject obj)
        {
            return obj.Attributes.TryGetValue("DateOfCompletion_C8FEC8EC-B9DD-4231-A46F-DCD2D0A3D082", out DValue a) ? a.DateValue : null;
        }

        public static string GetTaskSignerRole(INObject obj)
        {
            // Returns null when the role attribute is missing. ConvertToTask then skips it.
            return obj.Attributes.TryGetValue("ExecutorRole B9628414-E52A-483A-98B0-58C11ED1756B", out DValue a) ? a.StrValue : null;
        }

        /// <summary>
        /// The mirror relation keeps the original relation's id, type and version but points back
        /// at the task. Targets that cannot be loaded are skipped.
        /// </summary>
        private async Task AddBackRelationsAsync(DObject task, ObjectSelectorOld objectSelector, ObjectUpdaterOld objectUpdaterOld)
        {
            foreach (var relation in task.Relations)
            {
                var relatedObject = await objectSelector.SelectAsync(relation.TargetId);
                if (relatedObject == null)
                    continue;
                var backRelation = new DRelation
                {
                    Id = relation.Id,
                    TargetId = task.Id,
                    Type = relation.Type,
                    VersionId = relation.VersionId
                };
                relatedObject.Relations.Add(backRelation);
                await objectUpdaterOld.UpdateAsync(relatedObject);
            }
        }

        /// <summary>
        /// Enumerates objects for update, passing 10000 to the enumerator, and keeps only the
        /// requested type. Each id is marked as processed only after its callback finishes, so a
        /// workflow whose processing throws is not marked.
        /// </summary>
        private static async Task TraverseAsync(ObjectsAllSelectorLimitOld selector, int typeIdToProcess, Func<DObject, Task> process, IObjectsGuidsSelector guidsSeletor)
        {
            foreach (var obj in selector.EnumerateToUpdate(guidsSeletor, CancellationToken.None, 10000).Where(x => x.TypeId == typeIdToProcess))
            {
                if (_processed.Contains(obj.Id)) continue;
                await process(obj);
                _processed.Add(obj.Id);
            }
        }

        /// <summary>
        /// The record names only this object, so it is given to standalone tasks and new workflows,
        /// from which children inherit.
        /// </summary>
        private void AddRootAccess(DObject obj)
        {
            // Grants view, create, edit and approve (old Execute | View | Edit; the .2 copy of this
            // step stores the same 215) with no expiry (DateTime.MaxValue), applying only to
            // this object.
            obj.Access.Add(new AccessRecord(0, 0, obj.Id,
                new Access(AccessLevel.ViewEditApprove, DateTime.MaxValue, AccessInheritance.None, AccessType.Allow, null)));
        }

        /// <summary>
        /// The old task attribute keys this step turns into named attributes of the new task (see
        /// ConvertToTask), so they are not copied over as they are.
        /// </summary>
        private static class OldSystemAttributes
        {
            /// <summary>
            /// These keys must match the literals read by the getters above. A key left out of this
            /// list would also be copied raw into the new task.
            /// </summary>
            public static IEnumerable<string> GetTaskSystemAttributes()
            {
                return new[]
                {
                    "TaskKind_A87C8C5E-18EC-4D2A-B92B-8E596C8F3BDC",
                    "TaskIsVersion_EECBDB6A-E16B-4BE6-B901-AF895301C8BD",
                    "Title 578C65E3-A95E-44A5-942A-D3FA04956B82",
                    "Initiator CEA10431-5A8C-4F2A-965B-E780A58142B7",
                    "Executor 7620B1D4-B476-4169-8401-6A0C3D3A22F3",
                    "ExecutorRole B9628414-E52A-483A-98B0-58C11ED1756B",
                    "Description 6589B3AC-CE5B-43B4-902B-F88A1F396E25",
                    "TaskDeadlineDate DE08B9D6-59AF-42BE-9DA9-2B327D439A05",
                    "TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22",
                    "TaskByCopyTo 6B50090E-67DD-421E-8169-0BE25EB8F2E7",
                    "DateOfAssignment B8A06EEF-8572-4875-B02D-BA3D37C31BDD",
                    "DateOfCompletion_C8FEC8EC-B9DD-4231-A46F-DCD2D0A3D082"
                };
            }
        }

        /// <summary>
        /// Writes history items with one prepared REPLACE command, so a row with a conflicting key
        /// is replaced rather than rejected. Its parameters are shared, so each UpdateAsync call
        /// must complete before the next one starts.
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
                _command = new SQLiteCommand(connection)
                {
                    CommandText = "REPLACE INTO [history_items] ([id], [object_id], [reason], [creator_id], [created], [object]) " +
                                  "VALUES (@id, @objectId, @reason, @creatorId, @created, @object)"
                };
                _paramId = new SQLiteParameter() { DbType = DbType.Guid, ParameterName = "@id" };
                _paramObjectId = new SQLiteParameter() { DbType = DbType.Guid, ParameterName = "@objectId" };
                _paramReason = new SQLiteParameter() { DbType = DbType.String, ParameterName = "@reason" };
                _paramCreatorId = new SQLiteParameter() { DbType = DbType.Int32, ParameterName = "@creatorId" };
                _paramCreated = new SQLiteParameter() { DbType = DbType.DateTime, ParameterName = "@created" };
                _paramObject = new SQLiteParameter() { DbType = DbType.Binary, ParameterName = "@object" };
                _command.Parameters.Add(_paramId);
                _command.Parameters.Add(_paramObjectId);
                _command.Parameters.Add(_paramReason);
                _command.Parameters.Add(_paramCreatorId);
                _command.Parameters.Add(_paramCreated);
                _command.Parameters.Add(_paramObject);
            }

            public async Task UpdateAsync(DHistoryItem historyItem)
            {
                _paramId.Value = historyItem.Id;
                _paramObjectId.Value = historyItem.ObjectId;
                _paramReason.Value = historyItem.Reason;
                _paramCreatorId.Value = historyItem.CreatorId;
                _paramCreated.Value = historyItem.Created;
                using (var ms = new MemoryStream())
                {
                    // The snapshot object is stored as protobuf bytes in the object column.
                    ProtoSerializer.Serialize(ms, historyItem.Object);
                    _paramObject.Value = ms.ToArray();
                }

                await _command.ExecuteNonQueryAsync();
            }

            public void Dispose()
            {
                _command.Dispose();
            }
        }

        /// <summary>
        /// Holds ids resolved once from metadata, the org units and the set of known person ids.
        /// Its constructor throws if any expected state or type name is missing.
        /// </summary>
        private class CachedMetadata
        {
            private readonly HashSet<int> _people;

            public CachedMetadata(DMetadata metadata, IReadOnlyList<DPerson> people, Dictionary<int, DOrganisationUnit> orgUnits)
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
            /// Revoked counts as completed, so a stage whose tasks were all revoked rolls up to
            /// WorkflowCompleted.
            /// </summary>
            public bool IsCompletionState(Guid state)
            {
                return state == DoneStateId || state == ApprovedStateId || state == ReadStateId || state == WorkflowCompletedStateId || state == SystemStates.TASK_REVOKED_STATE_ID;
            }

            /// <summary>
            /// Returns the id unchanged when the person is known. Otherwise it returns the first id
            /// in the set, which throws if no people were loaded.
            /// </summary>
            public int FixPerson(int personId)
            {
                if (_people.Contains(personId))
                    return personId;
                return _people.First();
            }
        }

        /// <summary>
        /// Rolls child states up into one state. Completed wins when every added state is a
        /// completion state, or when nothing was added. Otherwise Running wins when any state is
        /// not NONE. Otherwise the result is NONE.
        /// </summary>
        private class WorkflowStateAggregator
        {
            private readonly CachedMetadata _metadata;
            private bool _isAnyRunning;
            /// <summary>
            /// Starts true, so an aggregator that receives no states reports WorkflowCompleted.
            /// </summary>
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

            public void AddState(Guid stateId)
            {
                // Example: adding Done and then Assigned sets the running flag and clears the
                // all-completed flag, which gives WorkflowRunning. A NONE state clears the
                // all-completed flag but sets nothing.
                if (stateId != SystemStates.NONE_STATE_ID)
                    _isAnyRunning = true;
                if (!_metadata.IsCompletionState(stateId))
                    _areAllCompleted = false;
            }
        }

        /// <summary>
        /// Runs on the messages database and moves every relation row from an old object id to a
        /// new one, reusing one prepared command.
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
                _paramOldId = new SQLiteParameter(DbType.Guid) { ParameterName = "@oldId" };
                _paramNewId = new SQLiteParameter(DbType.Guid) { ParameterName = "@newId" };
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
    }
}
