/*
 * Describes the card of one workflow task as its executor item and the workflow commands use it. A
 * card is built through one of the CreateCard overloads, with or without initial attribute values,
 * and can later switch to another type. Its entered values, their validity and its attachments are
 * then read back, and attachments come from nodes, file paths or ids.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.ClientCore.ObjectCard;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK.ObjectCard;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Workflow
{
    /// <summary>
    /// The card of one task of a workflow stage, as its executor item and the workflow commands
    /// use it.
    /// </summary>
    public interface IWorkflowItemObjectCardViewModel : IObjectCard
    {
        /// <summary>
        /// Raised when the card's values change.
        /// </summary>
        event EventHandler<EventArgs> ValuesChanged;

        WorkflowExecutorItem Executor { get; }
        IAttachmentsManager AttachmentsManager { get; }
        ObservableCollection<ICardControlViewModel> ViewModelCollection { get; }
        IReadOnlyDictionary<string, ObjectCardAttributeValue> Values { get; }
        ObjectCardContext ObjectCardContext { get; }
        bool IsValidInput { get; }

        void CreateCard(INType type, Guid currentObjectId, IObject editedObject, IObject parent, bool isReadOnly);
        /// <summary>
        /// Like the overload above, but the card also starts from the given attribute values.
        /// </summary>
        void CreateCard(INType type, Guid currentObjectId, IObject editedObject, IObject parent, IReadOnlyDictionary<string, DValue> initAttributes, bool isReadOnly);
        void SetNewType(INType type);
        void AutoFillFromAttachment(Guid attachmentId);
        void LoadAttachments(List<INodeViewModel> objects, List<string> paths);
        /// <summary>
        /// The awaitable way to load attachments by their ids.
        /// </summary>
        Task LoadAttachmentsAsync(List<Guid> attachments);
    }
}
