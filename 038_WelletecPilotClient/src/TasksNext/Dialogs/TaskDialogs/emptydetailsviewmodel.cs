/*
 * Acts as an object card that has no attributes of its own, only attachments. Every other card
 * property reports an empty or negative state: the control collection is empty, Values and Type
 * are null, all flags are false and the created date is DateTime.MinValue. The attachment lists
 * given to the constructor go to a VirtualWorkflowAttachmentsManger, which edits those same lists
 * in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.ObjectCard;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Workflow;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.Client.TasksNext.TaskObjectCard;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Collections;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.TaskDialogs
{
    internal class EmptyDetailsViewModel : IObjectCard
    {
        public EmptyDetailsViewModel(IViewModelContext viewModelContext,
            List<string> attachmentFileList, List<INodeViewModel> attachmentNodes,
            IAttachmentToTaskValueSetter attachmentToTaskValueSetter)
        {
            AttachmentsManager = new VirtualWorkflowAttachmentsManger(viewModelContext, attachmentFileList, attachmentNodes, attachmentToTaskValueSetter);
            // An empty collection that never changes, so any code looping over the card's controls
            // finds nothing.
            ViewModelCollection = new ReadOnlyObservableCollection<ICardControlViewModel>(new ObservableCollection<ICardControlViewModel>());
            CreatedBy = null;
            ModifiedBy = null;
        }
        public string CreatedBy { get; }
        public string ModifiedBy { get; }
        public IAttachmentsManager AttachmentsManager { get; }
        public IReadOnlyDictionary<string, ObjectCardAttributeValue> Values { get { return null; } }
        public ReadOnlyObservableCollection<ICardControlViewModel> ViewModelCollection { get; }

        public bool IsChildDialogOpen => false;

        public bool IsDataChanged => false;

        public bool IsCardUpdated => false;

        public bool IsValidInput => false;

        public bool IsNewObject => false;

        public INType Type => null;

        public DateTime CreatedDate => DateTime.MinValue;

        public string CreatedAuthor => null;

        /// <summary>
        /// IsValidInput is a constant, so this event has no-op accessors and never fires.
        /// </summary>
        public event EventHandler IsValidInputChanged { add { } remove { }  }

        /// <summary>
        /// Read-only state is not tracked; the call does nothing.
        /// </summary>
        public void SetIsReadOnly(bool value) { }
    }
}
