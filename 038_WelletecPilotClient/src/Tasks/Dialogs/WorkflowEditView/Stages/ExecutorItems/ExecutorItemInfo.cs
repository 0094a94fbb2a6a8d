/*
 * Immutable carrier of an executor's position id, optional deadline and relative-deadline flag.
 * The role subclass adds a Role string.
 */
using System;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems
{
    public class ExecutorItemInfo
    {
        public ExecutorItemInfo(int positionId, DateTime? deadline, bool isRelativeDeadline = false)
        {
            PositionId = positionId;
            Deadline = deadline;
            IsRelativeDeadline = isRelativeDeadline;
        }

        /// <summary>
        /// The setters are private, so every value is fixed by the constructor.
        /// </summary>
        public int PositionId { get; private set; }

        public DateTime? Deadline { get; private set; }

        public bool IsRelativeDeadline { get; private set; }
    }

    class ExecutorRoleItemInfo : ExecutorItemInfo
    {
        /// <summary>
        /// This overload passes false for the relative-deadline flag.
        /// </summary>
        public ExecutorRoleItemInfo(int positionId, DateTime? deadline, string role) : this(positionId, deadline, false, role)
        {
        }

        public ExecutorRoleItemInfo(int positionId, DateTime? deadline, bool isRelativeDeadline, string role) : base(positionId, deadline, isRelativeDeadline)
        {
            Role = role;
        }

        public string Role { get; private set; }
    }
}
