/*
 * Builds the task-type lists once, from the metadata types that are not deleted. The query methods
 * then walk each type's Children through the same filtered dictionary, so a deleted or unknown
 * child id never comes back. The root lists stay empty when no root type is found. AllTaskTypes
 * and AllWorkflowTypes are taken from every kept type whether or not a root exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository
{
    /// <summary>
    /// Task types read once from the metadata's types (by id); deleted types are left out. Without
    /// a task root type every list is empty.
    /// </summary>
    public class TaskTypesService : ITaskTypesService
    {
        private const string TASK_ROOT_TYPE_NAME = "root_tasks";

        private readonly Dictionary<int, INType> _types;

        public TaskTypesService(IReadOnlyDictionary<int, INType> types)
        {
            // Keyed by Id; ToDictionary throws if two kept types share an id.
            _types = types.Values.Where(x => !x.IsDeleted).ToDictionary(x => x.Id, x => x);
            // Compared ignoring case, so "ROOT_TASKS" also matches; when nothing matches, RootType
            // is null and GetChildren yields nothing for it.
            RootType = _types.Values.FirstOrDefault(x => string.Equals(x.Name, TASK_ROOT_TYPE_NAME, StringComparison.OrdinalIgnoreCase));
            TaskRootChildTypes = GetChildren(RootType).ToList();
            RootTaskTypes = TaskRootChildTypes.Where(x => x.IsTaskType()).ToList();
            RootWorkflowTypes = TaskRootChildTypes.Where(x => x.IsWorkflowType()).ToList();
            AllTaskTypes = _types.Values.Where(x => x.IsTaskType()).ToList();
            AllWorkflowTypes = _types.Values.Where(x => x.IsWorkflowType()).ToList();
        }

        public INType RootType { get; }
        public List<INType> RootTaskTypes { get; }
        public List<INType> RootWorkflowTypes { get; }
        public List<INType> AllTaskTypes { get; }
        public List<INType> TaskRootChildTypes { get; }
        public List<INType> AllWorkflowTypes { get; }

        /// <summary>
        /// The first stage type among the workflow type's children, or null.
        /// </summary>
        public INType GetStageType(INType workflowType)
        {
            // Children are checked in the order of the type's Children list, so the first stage
            // child listed wins.
            return GetChildren(workflowType).FirstOrDefault(x => x.IsWorkflowStageType());
        }

        public IEnumerable<INType> GetStageTaskTypes(INType stageType)
        {
            return GetSubTaskTypes(stageType);
        }

        public IEnumerable<INType> GetSubTaskTypes(INType type)
        {
            // Materialised with ToList, so callers can enumerate the result more than once without
            // walking the children again.
            return GetChildren(type).Where(x => x.IsTaskType()).ToList();
        }

        public IEnumerable<INType> GetSubWorkflowTypes(INType type)
        {
            return GetChildren(type).Where(x => x.IsWorkflowType()).ToList();
        }

        /// <summary>
        /// Lazy iterator: a null type yields nothing, and child ids missing from _types are skipped
        /// while the rest keep their order.
        /// </summary>
        private IEnumerable<INType> GetChildren(INType type)
        {
            if (type == null)
                yield break;

            foreach (var childId in type.Children)
            {
                if (_types.TryGetValue(childId, out var child))
                    yield return child;
            }
        }
    }
}
