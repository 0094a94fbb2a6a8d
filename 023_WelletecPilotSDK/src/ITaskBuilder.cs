/*
 * Sets the fields of a task created or edited through ITaskModifier. Every setter returns the
 * builder so calls chain, and TaskObject exposes the task. SetAttribute is overloaded by value
 * type, so C# picks the overload from the argument's static type: 5 selects int, 5L selects long,
 * 5.0 selects double and 5m selects decimal.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.SDK
{
    public interface ITaskBuilder
    {
        ITaskBuilder SetAttribute(string name, string value);
        ITaskBuilder SetAttribute(string name, int value);
        ITaskBuilder SetAttribute(string name, double value);
        ITaskBuilder SetAttribute(string name, DateTime value);
        ITaskBuilder SetAttribute(string name, decimal value);
        ITaskBuilder SetAttribute(string name, long value);
        ITaskBuilder RemoveAttribute(string name);
        ITaskBuilder SetTitle(string title);
        ITaskBuilder SetDescription(string description);
        ITaskBuilder SetState(State state);
        /// <summary>
        /// The executor is given as a position id, not a person id.
        /// </summary>
        ITaskBuilder SetExecutor(int positionId);
        ITaskBuilder SetDeadline(DateTime deadlineDate);
        ITaskBuilder SetRelativeDeadline(DateTime relativeDeadline);
        ITaskBuilder SetInitiatorAttachments(IEnumerable<Guid> attachments);
        ITaskBuilder SetExecutorAttachments(IEnumerable<Guid> attachments);
        ITaskBuilder SetExecutorRole(string role);
        ITaskBuilder SetValidationPhase(bool withValidation);
        /// <summary>
        /// Auditors are given as position ids, while ITaskObject.Auditors returns them as
        /// organisation units.
        /// </summary>
        ITaskBuilder SetAuditors(IEnumerable<int> auditorPositions);
        ITaskBuilder SetTags(IEnumerable<string> tags);
        ITaskBuilder SetKind(TaskKind kind);
        ITaskObject TaskObject { get; }
    }
}
