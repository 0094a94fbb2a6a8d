/*
 * String constants for attribute names, state values and type names, grouped into three nested
 * static classes.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    public static class DemoConfiguration
    {
        /// <summary>
        /// Because these are const fields, their values are copied into every compiled caller, so
        /// changing one means rebuilding every assembly that uses it.
        /// </summary>
        public static class Attributes
        {
            public const string AUDITORS = "auditors";
            public const string INITIATOR = "initiator";
            public const string EXECUTOR = "executor";
            public const string STATE = "state";
            public const string DEADLINE = "deadlineDate";
            public const string DATE_OF_ASSIGNMENT = "dateOfAssignment";
            public const string DATE_OF_COMPLETION = "dateOfCompletion";
            public const string TITLE = "title";
            public const string DESCRIPTION = "description";
            public const string SIGN_ROLE = "signingRole";
            /// <summary>
            /// WORKFLOW_NAME has the same value as TITLE, so both name one attribute and cannot be
            /// told apart by value.
            /// </summary>
            public const string WORKFLOW_NAME = "title";
            public const string STAGE_ORDER = "order";
            public const string AUTO_COMPLETE_PARENT = "autoCompleteParent";
            public const string RESPOSIBLE = "responsible";
            public const string ACTUAL_FOR = "actualFor";
            /// <summary>
            /// Unlike the other values, this one starts with a capital letter, so any
            /// case-sensitive comparison must match it exactly.
            /// </summary>
            public const string CONVERTED_TASK_ID = "ConvertedTaskId";
            public const string TEXT = "text";

        }
        /// <summary>
        /// State values are camelCase strings; NONE is the explicit string "none", not an empty or
        /// null value.
        /// </summary>
        public static class States
        {
            public const string NONE = "none";
            public const string REVOKED = "revoked";
            public const string ASSIGNED = "assigned";
            public const string IN_PROGRESS = "inProgress";
            public const string ON_VALIDATION = "onValidation";
            public const string DONE = "done";
            public const string APPROVED = "approved";
            public const string READ = "read";
            public const string WORKFLOW_RUNNING = "workflowRunning";
            public const string HAS_REMARKS = "hasRemarks";
            public const string NOT_APPROVED =  "notApproved";
            public const string WORKFLOW_COMPLETED = "workflowCompleted";
            public const string NO_EXECUTOR = "noExecutor";
            public const string UNABLE_TO_COMPLETE = "unableToComplete";
            public const string ACCEPTED = "accepted";
        }
        /// <summary>
        /// Type names join a prefix such as task_, workflow_ or stage_ with a suffix; for example,
        /// TASK_APPROVAL is "task_approval".
        /// </summary>
        public static class Types
        {
            public const string TASK_SIMPLE = "task_simple";
            public const string WORKFLOW_COMMON = "workflow_common";
            public const string STAGE_COMMON = "stage_common";
            public const string TASK_APPROVAL = "task_approval";
            public const string TASK_TO_READ_DOCUMENT = "task_toReadDocument";
            public const string TASK_TO_REVIEW_DOCUMENT = "task_toReviewDocument";
        }
    }
}
