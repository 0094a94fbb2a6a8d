/*
 * Base for activities that need the workflow around a task. GetWorkflowAsync returns the task
 * itself when its type is a workflow type. Otherwise it walks up the parents to the nearest stage
 * and returns that stage's parent, or null if there is no stage or the parent is not a workflow
 * type. GetStagesAsync loads a workflow's children, keeps the stage-typed ones, and orders them by
 * their "order" attribute.
 */
using Welletec.Pilot.Automation;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.AutomationScripts.Activities
{
    public abstract class WorkflowProcessingActivity : AutomationActivity
    {
        protected async Task<INObject> GetWorkflowAsync(
          INObject initTask,
          IReadOnlyDictionary<int, INType> types,
          IModifierBackend backend)
        {
            var type = types[initTask.TypeId];
            //если процессинг есть у корневого объекта, возвращаем сам объект
            if (type.IsWorkflowType())
                return initTask;

            //получаем этап, содержащий таск
            var stage = await GetStageAsync(initTask, backend, types);

            if (stage == null)
                return null;

            //получаем родительский объект для этапа
            var workflow = await backend.GetObjectAsync(stage.ParentId);
            var workflowType = types[workflow.TypeId];
            return !workflowType.IsWorkflowType() 
                ? null 
                : workflow;
        }

        private async Task<INObject> GetStageAsync(INObject initTask, IModifierBackend backend, IReadOnlyDictionary<int, INType> types)
        {
            // The walk starts at the parent, so the task itself is never taken as its own stage.
            var currentParent = initTask.ParentId;

            //идем вверх по родителям, пока не найем объект этапа
            while (true)
            {
                var parent = await backend.GetObjectAsync(currentParent);
                if (parent == null)
                    return null;

                var type = types[parent.TypeId];
                // The id advances before the type test, so the next pass looks one level higher.
                currentParent = parent.ParentId;

                if (type.IsWorkflowStageType())
                {
                    return parent;
                }
            }
        }

        /// <summary>
        /// Sorting is deferred: the order keys are parsed only when the result is enumerated.
        /// </summary>
        protected async Task<IOrderedEnumerable<INObject>> GetStagesAsync(INObject workflow, IReadOnlyDictionary<int, INType> types, IModifierBackend backend)
        {
            var stages = new List<INObject>();
            //перебираем дочерние объекты и ищем этапы
            foreach (var workflowChild in workflow.Children)
            {
                var child = await backend.GetObjectAsync(workflowChild.ObjectId);
                if (types[child.TypeId].IsWorkflowStageType())
                    stages.Add(child);
            }
            //сортируем
            return stages.OrderBy(x =>
            {
                // Stages without "order" sort as 0, and ties keep child order, so orders 2, none
                // and 1 come out as none, 1, 2.
                return x.Attributes.TryGetValue("order", out var val) ? int.Parse(val.ToString(), CultureInfo.InvariantCulture) : 0;
            });
        }
    }
}
