/*
 * Converts stored task templates from an old workflow format into serialized change sets of new
 * task and workflow objects. UpdateMainAsync reads the metadata once. It then walks the object
 * tree depth-first from the task template root. Each object of the task template type goes to
 * ConvertTaskTemplate, which deserializes the stored workflow and picks one of two conversions.
 * The simple conversion produces one task object. The common conversion produces a root, its
 * stages and their tasks. Both conversions give every new object and relation a fresh Guid and
 * serialize the result with TaskTemplateSerializer, using a dictionary of types keyed by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.UpdateScripts.OldTypes;
using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20190828 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20190828;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            // The selectors read through a pool made from the single connection, while the updater
            // writes through the connection itself.
            var connectionPool = connection.AsConnectionPool();
            using (var metadataSelector = new MetadataSelector(connectionPool))
            using (var selector = new ObjectSelectorOld(connectionPool))
            using (var updater = new ObjectUpdaterOld(connection))
            {
                var metadata = await metadataSelector.SelectAsync();
                // First throws InvalidOperationException if no type has this name, which aborts
                // the whole script.
                var taskTemplateType = metadata.Types.First(x => x.Name == "Task_template_05339782-CCBA-4786-80C3-0F6C7E0EF3C5");

                // An explicit stack gives a depth-first walk without recursion. Children are
                // pushed even for converted templates, so templates nested under other templates
                // are reached too.
                var objectsToVisit = new Stack<Guid>();
                objectsToVisit.Push(DObject.TaskTemplateRootId);
                while (objectsToVisit.Any())
                {
                    var current = await selector.SelectAsync(objectsToVisit.Pop());
                    if (current.TypeId == taskTemplateType.Id)
                    {
                        ConvertTaskTemplate(current, metadata);
                        // The object is written back whenever its type matches, including when
                        // ConvertTaskTemplate returned early because the value attribute was
                        // absent.
                        await updater.UpdateAsync(current);
                    }
                    // Because the stack is last-in, first-out, siblings are visited in reverse of
                    // the order they are pushed.
                    foreach (var child in current.Children)
                    {
                        objectsToVisit.Push(child.ObjectId);                        
                    }
                }                            
            }
        }

        private void ConvertTaskTemplate(DObject obj, DMetadata metadata)
        {
            // Templates without a stored value are left unconverted.
            if (!obj.Attributes.TryGetValue("Task_template_value_3C190DF3-3644-47F4-AF64-45C140207054", out var val))
                return;

            var oldWf = WorkflowSerializer.Deserialize(val.StrValue);
            // Both branches return the serialized string, which replaces the old workflow value in
            // the same attribute.
            var newValue = IsSimpleTask(oldWf) ? ConvertToSimpleTask(oldWf, metadata) : ConvertToCommonWorkflow(oldWf, metadata);          
            obj.Attributes["Task_template_value_3C190DF3-3644-47F4-AF64-45C140207054"] = newValue;
        }

        /// <summary>
        /// Simple means kind Regular, exactly one stage and exactly one executor. One stage with two
        /// executors therefore becomes a common workflow.
        /// </summary>
        private bool IsSimpleTask(Workflow workflow)
        {
            // Non-Regular kinds go to the common workflow even with one stage and one executor.
            if (workflow.Kind != WorkflowKind.Regular)
                return false;
            if (workflow.Stages.Count != 1)
                return false;
            if (workflow.Stages[0].Executors.Count != 1)
                return false;
            return true;
        }

        /// <summary>
        /// The single executor is stored as a one-element array, and all workflow auditors are
        /// stored by position id. Each attachment becomes a TaskAttachments relation with a new
        /// relation id that targets the existing attachment id.
        /// </summary>
        private string ConvertToSimpleTask(Workflow workflow, DMetadata metadata)
        {
            var executor = workflow.Stages[0].Executors[0];
            var task = new DObject();

            task.Attributes["title"] = workflow.Title;
            task.Attributes["description"] = workflow.Description;
            task.Attributes["executor"] = new[] { executor.PositionId };
            task.Attributes["auditors"] = workflow.Auditors.Select(x => x.PositionId).ToArray();
            task.Id = Guid.NewGuid();
            // Throws if the metadata has no "task_simple" type.
            task.TypeId = metadata.Types.First(x => x.Name == "task_simple").Id;

            foreach (var attachment in workflow.Attachments)
            {
                task.Relations.Add(new DRelation { Id = Guid.NewGuid(), TargetId = attachment.Id, Type = RelationType.TaskAttachments });
            }

            var changes = new INChange[] { DChange.NChange(null, task) };
            // ToDictionary throws if two metadata types share an id.
            var typesDict = metadata.Types.ToDictionary(x => x.Id, x => (INType)x);
            string val = TaskTemplateSerializer.Serialize(changes, typesDict);
            return val;
        }

        /// <summary>
        /// Builds three levels: one workflow_common root, one stage_common object per old stage,
        /// and one task per executor of that stage. For example, two stages with 3 and 1 executors
        /// give 1 + 2 + 4 = 7 objects.
        /// </summary>
        private string ConvertToCommonWorkflow(Workflow workflow, DMetadata metadata)
        {
            var root = new DObject();
            var stages = new List<DObject>();
            var tasks = new List<DObject>();

            root.Attributes["title"] = workflow.Title;
            root.Id = Guid.NewGuid();
            root.TypeId = metadata.Types.First(x => x.Name == "workflow_common").Id;
            for (int i = 0; i < workflow.Stages.Count; i++)
            {
                var stage = workflow.Stages[i];
                var stageObj = new DObject();
                stageObj.Id = Guid.NewGuid();
                // Each link is recorded both ways: ParentId on the child and an entry in the
                // parent's Children.
                stageObj.ParentId = root.Id;
                stageObj.TypeId = metadata.Types.First(x => x.Name == "stage_common").Id;
                // Order is 1-based and stored as a long, so the first stage (i = 0) gets 1.
                stageObj.Attributes["order"] = (long)(i + 1);

                foreach (var executor in stage.Executors)
                {
                    var task = new DObject();
                    task.Id = Guid.NewGuid();
                    task.ParentId = stageObj.Id;
                    // The task type follows the stage kind. An unsupported kind throws and stops
                    // the migration.
                    task.TypeId = GetTaskTypeId(stage.Kind, metadata);
                    task.Attributes["executor"] = new[] { executor.PositionId };
                    // Every task in every stage gets the full workflow auditor list, together with
                    // the workflow title, description and attachments.
                    task.Attributes["auditors"] = workflow.Auditors.Select(x => x.PositionId).ToArray();
                    task.Attributes["title"] = workflow.Title;
                    task.Attributes["description"] = workflow.Description;
                    task.Attributes["signingRole"] = executor.Role;
                    foreach (var attachment in workflow.Attachments)
                    {
                        task.Relations.Add(new DRelation { Id = Guid.NewGuid(), TargetId = attachment.Id, Type = RelationType.TaskAttachments });
                    }
                    stageObj.Children.Add(task);
                    tasks.Add(task);
                }
                root.Children.Add(stageObj);
                stages.Add(stageObj);
            }

            // Changes are listed as the root first, then the stages in order, then the tasks, so
            // each parent precedes its children.
            var changes = new[] { root }.Union(stages).Union(tasks).Select(x => DChange.NChange(null, x));
            var typesDict = metadata.Types.ToDictionary(x => x.Id, x => (INType)x);
            string val = TaskTemplateSerializer.Serialize(changes, typesDict);
            return val;
        }

        /// <summary>
        /// Maps an old stage kind to a new task type by name. For example, Agreement maps to
        /// "task_approval". Each branch throws if that type is missing from the metadata.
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
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
