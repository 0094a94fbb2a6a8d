/*
 * Declares what a workflow stage view model exposes on top of attribute access: its stage type,
 * stage manager, new flag, position index, id and executor items. It also declares a wrapper that
 * shows a task type in lists.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Workflow
{
    public interface IWorkflowStageViewModel : IAttrsSource
    {
        INType StageType { get; }
        IStageManager StageManager { get; }
        bool IsNew { get; }
        int ObjectIndex { get; }
        Guid Id { get; }
        IEnumerable<OrgUnitItem> OrgUnitItems { get; }
    }

    public class TaskTypeItem
    {
        public TaskTypeItem(INType type)
        {
            Type = type;
        }

        public INType Type { get; }

        /// <summary>
        /// Title is the display text, while ToString returns Name.
        /// </summary>
        public string Title => Type.Title;

        public string Name => Type.Name;

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Equality uses only the wrapped type's Id, so two wrappers built from separate INType
        /// instances with the same Id are equal; GetHashCode hashes the same Id so hashing stays
        /// consistent with this.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is TaskTypeItem item && item.Type.Id == this.Type.Id;
        }

        public override int GetHashCode()
        {
            return Type.Id.GetHashCode();
        }
    }
}
