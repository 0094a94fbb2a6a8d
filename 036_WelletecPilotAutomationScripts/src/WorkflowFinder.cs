/*
 * Finds the workflow that owns a task by going from the task's parent stage up through its
 * ancestors until it reaches an object of workflow type. Through kind it reports whether that
 * workflow appears as created or changed in the supplied changes; kind is None when no workflow is
 * found.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.AutomationScripts
{
    public class WorkflowFinder : IWorkflowFinder
    {
        private readonly Func<Guid, INObject> _getObjectFunc;

        public WorkflowFinder(Func<Guid, INObject> getObjectFunc)
        {
            _getObjectFunc = getObjectFunc;
        }
        
        public INObject FindWorkflow(INObject task, IEnumerable<INChange> sourceChanges, INMetadata metadata, out WorkflowFindActionKind kind)
        {

            // Keyed by the new object's id, so if several changes share an id, the last one wins.
            var changedKind = new Dictionary<Guid, INChange>();
            foreach (var change in sourceChanges)
            {
                changedKind[change.New.Id] = change;
            }
            var stage = ObjectGetter.GetObject(task.ParentId, changedKind, _getObjectFunc, out kind);
            if (stage == null)
            {
                kind = WorkflowFindActionKind.None;
                return null;
            }
            var typesCashe = TypesCache.GetTypeCache(metadata);
            var type = typesCashe.ById(stage.TypeId);

            if (type is null) return null;
            // The task's direct parent must be a workflow stage; otherwise no workflow is looked
            // for.
            if (!type.IsWorkflowStageType())
            {
                kind = WorkflowFindActionKind.None;
                return null;
            }
            var workflow = ObjectGetter.GetObject(stage.ParentId, changedKind, _getObjectFunc, out kind);
            if (workflow is null)
            {
                kind = WorkflowFindActionKind.None;
                return null;
            }
            // Each step overwrites kind with the label of the ancestor just fetched, so the
            // returned kind belongs to the workflow itself. An ancestor whose type is unknown ends
            // the search with null, and an empty parent id ends it with kind None.
            do
            {
                var workflowType = typesCashe.ById(workflow.TypeId);
                if (workflowType == null)
                    return null;
                if (workflowType.IsWorkflowType())
                    return workflow;
                workflow = ObjectGetter.GetObject(workflow.ParentId, changedKind, _getObjectFunc, out kind);
            } while (workflow != null);
            return null;
        }
    }
}
