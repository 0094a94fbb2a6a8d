using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    /// <summary>
    /// Sets the older generation's task attributes (see DataClasses.TaskExtensions for their names).
    /// </summary>
    public interface ITaskChangeBuilder
    {
        ITaskChangeBuilder SetTitle(string title);
        ITaskChangeBuilder SetDescription(string description);
        ITaskChangeBuilder SetDeadline(DateTime? deadline, bool isRelative);
        ITaskChangeBuilder SetValidationPhase(bool withValidation);
        ITaskChangeBuilder SetState(State state);
        ITaskChangeBuilder SetDateOfCompletion(DateTime? dateOfCompletion);
        ITaskChangeBuilder SetKind(TaskKind kind);
        ITaskChangeBuilder SetAuditors(IEnumerable<int> auditors);
        ITaskChangeBuilder SetTags(IEnumerable<string> tags);
        /// <summary>
        /// The older agreement operations' attributes (038 Tasks/): the role the executor signs
        /// in, and the initiator's own signing with the role chosen for it.
        /// </summary>
        ITaskChangeBuilder SetExecutorRole(string role);
        ITaskChangeBuilder SetIsCheckedSignMeAs(bool isChecked);
        ITaskChangeBuilder SetSelectedRole(string role);
        ITaskChangeBuilder SetStageOrder(long order);
        ITaskChangeBuilder SetInitiatorAttachments(IEnumerable<Guid> attachments);
        ITaskChangeBuilder RemoveInitiatorAttachments(Guid[] attachments);
    }
}
