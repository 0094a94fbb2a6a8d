/*
 * Converts every task template stored under the task-template root from its old serialized
 * workflow into the newer serialized object form. The method walks the tree depth-first with an
 * explicit stack, loading each object by id. Objects of the task template type are rewritten in
 * place and saved. Children of every visited object are pushed afterwards, so templates nested
 * below non-template objects are still reached. A workflow with one stage and one executor becomes
 * a single simple task. Any other workflow becomes a workflow object with stage children, and each
 * stage holds one task per executor.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Server.UpdateScripts.Scripts.Databases.Migrator;
using Welletec.Pilot.Server.UpdateScripts.OldTypes;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20190828 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20190828;

        /// <summary>
        /// Metadata is read first because every type lookup below depends on it. Selectors read
        /// through the pooled wrapper, and the updater writes through the raw connection.
        /// </summary>
        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
           
            var pool = connection.AsConnectionPool();
                using (var metadataSelector = new MetadataSelector(pool))
                using (var selector = new ObjectSelectorOld(pool))
                using (var updater = new ObjectUpdaterOld(connection))
                {
                    var metadata = await metadataSelector.SelectAsync();

                    // First throws InvalidOperationException if no type has this name, which stops
                    // the whole script instead of skipping the conversion.
                    var taskTemplateType = metadata.Types.First(x => x.Name == "Task_template_05339782-CCBA-4786-80C3-0F6C7E0EF3C5");
                    // Children are pushed in order, so siblings are popped in reverse: the last
                    // child is visited first.
                    var stack = new Stack<Guid>();
                    stack.Push(DObject.TaskTemplateRootId);
                    while (stack.Any())
                    {
                        var currentId = stack.Pop();
                        var current = await selector.SelectAsync(currentId);
                        if (current.TypeId == taskTemplateType.Id)
                        {
                            // ConvertTaskTemplate mutates current, and UpdateAsync then persists
                            // it. The update runs even when the conversion returned early without
                            // changing anything.
                            ConvertTaskTemplate(current, metadata);
                            await updater.UpdateAsync(current);
                        }

                        foreach (var child in current.Children)
                        {
                            stack.Push(child.ObjectId);
                        }
                    }
                }
            
        }

        /// <summary>
        /// Leaves the object untouched when it lacks the template value attribute. Otherwise it
        /// replaces that attribute's serialized workflow with the template serializer's output.
        /// </summary>
        private void ConvertTaskTemplate(DObject obj, DMetadata metadata)
        {
            DValue attribute;
            if (!obj.Attributes.TryGetValue("Task_template_value_3C190DF3-3644-47F4-AF64-45C140207054", out attribute))
                return;

            var workflow = WorkflowSerializer.Deserialize(attribute.StrValue);

            // The simple-task form is chosen only for the narrow shape IsSimpleTask accepts.
            // Everything else goes through the general workflow layout.
            var newValue = IsSimpleTask(workflow) ? ConvertToSimpleTask(workflow, metadata) : ConvertToCommonWorkflow(workflow, metadata);
            obj.Attributes["Task_template_value_3C190DF3-3644-47F4-AF64-45C140207054"] = newValue;
        }

        /// <summary>
        /// A workflow of kind Task with one stage holding two executors returns false here and is
        /// converted as a common workflow.
        /// </summary>
        private bool IsSimpleTask(Workflow workflow)
        {
            if (workflow.Kind != TaskKind.Task)
                return false;
            if (workflow.Stages.Count != 1)
                return false;
            if (workflow.Stages[0].Executors.Count != 1)
                return false;
            return true;
        }

        /// <summary>
        /// Relies on IsSimpleTask having passed, so the first stage and its first executor exist.
        /// </summary>
        private string ConvertToSimpleTask(Workflow workflow, DMetadata metadata)
        {
            var executor = workflow.Stages[0].Executors[0];

            var obj = new DObject();
            obj.Attributes["title"] = workflow.Title;
            obj.Attributes["description"] = workflow.Description;
            // The single executor is stored as a one-element array, the same array form used for
            // auditors.
            obj.Attributes["executor"] = new[] {executor.PositionId};
            obj.Attributes["auditors"] = workflow.Auditors.Select(x => x.PositionId).ToArray();
            obj.Id = Guid.NewGuid();
            obj.TypeId = metadata.Types.First(x => x.Name == "task_simple").Id;

            foreach (var attachment in workflow.Attachments)
            {
                // Each attachment becomes an Inner relation with a fresh relation id, targeting
                // the attachment's own id.
                obj.Relations.Add(new DRelation{ Id = Guid.NewGuid(), TargetId = attachment.Id, Type = RelationType.Inner});
            }

            var changes = new[] {DChange.NChange(null, obj)};
            // ToDictionary throws ArgumentException if two metadata types share an id.
            var typesDict = metadata.Types.ToDictionary(x => x.Id, x => (INType) x);

            return TaskTemplateSerializer.Serialize(changes, typesDict);
        }

        /// <summary>
        /// Builds a three-level tree linked both ways, through ParentId and Children: one workflow
        /// object, one stage per old stage, and one task per executor in that stage.
        /// </summary>
        private string ConvertToCommonWorkflow (Workflow workflow, DMetadata metadata)
        {
            var wrkflow = new DObject();
            var stages = new List<DObject>();
            var tasks = new List<DObject>();

            wrkflow.Attributes["title"] = workflow.Title;
            wrkflow.Id = Guid.NewGuid();
            wrkflow.TypeId = metadata.Types.First(x => x.Name == "workflow_common").Id;

            for (int i = 0; i < workflow.Stages.Count; i++)
            {
                var stage = workflow.Stages[i];
                var stgObj = new DObject();
                stgObj.Id = Guid.NewGuid();
                stgObj.ParentId = wrkflow.Id;
                stgObj.TypeId = metadata.Types.First(x => x.Name == "stage_common").Id;
                // Order is 1-based and stored as long, so the first stage (index 0) gets order 1.
                stgObj.Attributes["order"] = (long)i + 1;

                foreach (var executor in stage.Executors)
                {
                    var taskObj = new DObject();
                    taskObj.Id = Guid.NewGuid();
                    taskObj.ParentId = stgObj.Id;
                    // The stage's kind, not the workflow's, picks the task type. An unhandled kind
                    // throws NotSupportedException and aborts the script.
                    taskObj.TypeId = GetTaskTypeId(stage.Kind, metadata);
                    taskObj.Attributes["executor"] = new[] { executor.PositionId };
                    // Every task repeats the workflow-level auditors, title, description and
                    // attachments. Only the executor and its role as signing role differ per task.
                    taskObj.Attributes["auditors"] = workflow.Auditors.Select(x => x.PositionId).ToArray();
                    taskObj.Attributes["title"] = workflow.Title;
                    taskObj.Attributes["description"] = workflow.Description;
                    taskObj.Attributes["signingRole"] = executor.Role;

                    foreach (var attachment in workflow.Attachments)
                    {
                        taskObj.Relations.Add(new DRelation { Id = Guid.NewGuid(), TargetId = attachment.Id, Type = RelationType.Inner });
                    }

                    stgObj.Children.Add(taskObj);
                    tasks.Add(taskObj);
                }
                wrkflow.Children.Add(stgObj);
                stages.Add(stgObj);
            }
            // Union keeps first-seen order, so the workflow comes first, then all stages, then all
            // tasks, and each parent precedes its children. Every object is a new instance, so
            // none is dropped as a duplicate.
            var changes = new[] { wrkflow }.Union(stages).Union(tasks).Select(x => DChange.NChange(null, x));
            var typesDict = metadata.Types.ToDictionary(x => x.Id, x => (INType)x);

            return TaskTemplateSerializer.Serialize(changes, typesDict);
        }

        /// <summary>
        /// Maps a task kind to the id of the metadata type with the matching name. First throws if
        /// that type is missing.
        /// </summary>
        private int GetTaskTypeId(TaskKind kind, DMetadata metadata)
        {
            switch (kind)
            {
                case TaskKind.Task:
                    return metadata.Types.First(x => x.Name == "task_simple").Id;
                case TaskKind.Agreement:
                    return metadata.Types.First(x => x.Name == "task_approval").Id;
                case TaskKind.Acquaintance:
                    return metadata.Types.First(x => x.Name == "task_toReadDocument").Id;
            }

            throw new NotSupportedException();
        }
    }
}
