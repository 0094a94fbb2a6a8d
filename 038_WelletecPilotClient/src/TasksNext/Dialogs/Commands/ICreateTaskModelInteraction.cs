/*
 * Internal contract for a task-creation dialog model: its type, current task id, attribute values,
 * attachments and card view model. It offers a CanCreate check and an OnFinish callback given the
 * result and the created object.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.Commands
{
    interface ICreateTaskModelInteraction
    {
        void OnFinish(bool result, INObject createdObj);

        INType Type { get; }
        Guid CurrentTaskId { get; }
        bool CanCreate();
        /// <summary>
        /// handleNumeratorValues defaults to true, so callers must pass false explicitly to skip
        /// numerator handling.
        /// </summary>
        IReadOnlyDictionary<string, DValue> GetAttrValues(bool handleNumeratorValues = true);
        IEnumerable<IAttachment> Attachments { get; }
        bool AutoCompleteParentTask { get; }
        ObjectCardViewModel ObjectCardViewModel { get; }
        string GetSerializedChange(bool isTemplate);
    }
}
