/*
 * Obsolete internal view of a workflow editing form that exposes the title, description,
 * attachments, an observable list of stages, auditors and tags. It also carries flags for
 * read-only mode, signing as a selected role, and additional requests. Every member is a getter,
 * so state can change only through the returned managers and the stage collection.
 */
namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Welletec.Pilot.Client.Controls.TagsManager;
    using Welletec.Pilot.Client.Extensions;
    using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Auditors;
    using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Commands;
    using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;
    using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
    using DataClasses;
    using Welletec.Pilot.Client.ObjectCard;
    using Welletec.Pilot.Client.Common;
    using SDK.TaskTemplates;

    [Obsolete]
    interface IMixedWorkflowViewModel
    {
        bool IsReadonly { get; }

        string TaskTitle { get; }

        string TaskDescription { get; }

        IAttachmentsManager AttachmentsManager { get; }

        ObservableCollection<StageViewModel> Stages { get; }

        IEnumerable<AuditorExecutorItem> Auditors { get; }

        bool IsCheckedSignMeAs { get; }

        string SelectedRole { get; }

        bool IsAdditionalRequests { get; }

        ITagsManager TagsManager { get; }
    }
}
