/*
 * Extends the common builder with task setters for initiator, executor, deadline and attachments,
 * each returning INextTaskChangeBuilder so chains keep the task type.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.DataModifier.NextTasks.ChangeBuilders
{
    /// <summary>
    /// Applies changes & builds commit object for next task modifier.
    /// </summary>
    public interface INextTaskChangeBuilder : ICommonChangeBuilder, IChangeHost
    {
        INextTaskChangeBuilder SetInitiator(int positionId);

        INextTaskChangeBuilder SetExecutor(int positionId);

        /// <summary>
        /// Obsolete, and the overload below also takes a nullable day count plus template and
        /// calendar flags.
        /// </summary>
        [Obsolete]
        INextTaskChangeBuilder SetDeadline(DateTime? deadlineDate, bool isRelative);

        INextTaskChangeBuilder SetDeadline(DateTime? deadline, int? deadlineDays, bool isRelative, bool isTemplate, bool hasCalendarSource);

        INextTaskChangeBuilder SetAttachments(IList<Guid> executorItemAttachments);
    }
}
