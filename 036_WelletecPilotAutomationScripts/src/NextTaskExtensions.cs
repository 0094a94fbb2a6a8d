using System;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Reads what makes an object a task, a workflow or a workflow stage, and the system attributes
    /// those objects carry. Task types are named "task_...", workflow types "workflow_..." and
    /// stage types "stage_...".
    /// </summary>
    public static class NextTaskExtensions
    {
        private const string TASK_TYPE_PREFIX = "task_";
        private const string WORKFLOW_TYPE_PREFIX = "workflow_";
        private const string WORKFLOW_STAGE_TYPE_PREFIX = "stage_";

        public static bool IsTaskType(this INType type)
        {
            return HasPrefix(type, TASK_TYPE_PREFIX);
        }

        public static bool IsWorkflowType(this INType type)
        {
            return HasPrefix(type, WORKFLOW_TYPE_PREFIX);
        }

        public static bool IsWorkflowStageType(this INType type)
        {
            return HasPrefix(type, WORKFLOW_STAGE_TYPE_PREFIX);
        }

        /// <summary>
        /// The state held in the "state" attribute; an object without it, or with no Guid in it, is
        /// in the none state.
        /// </summary>
        public static Guid GetNextTaskState(this INObject obj)
        {
            if (obj.Attributes.TryGetValue(SystemTaskAttributes.STATE, out var value) && value?.GuidValue != null)
                return value.GuidValue.Value;

            return SystemStates.NONE_STATE_ID;
        }

        /// <summary>
        /// A stage's place in its workflow from the "order" attribute, counted from 1; 0 when the
        /// attribute is missing.
        /// </summary>
        public static long GetNextTaskStageOrder(this INObject obj)
        {
            if (obj.Attributes.TryGetValue(SystemTaskAttributes.STAGE_ORDER, out var value) && value?.IntValue != null)
                return value.IntValue.Value;

            return 0;
        }

        private static bool HasPrefix(INType type, string prefix)
        {
            return type?.Name != null && type.Name.StartsWith(prefix, StringComparison.Ordinal);
        }
    }
}
