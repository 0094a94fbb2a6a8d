/*
 * Builds the state behind a dialog that creates a follow-up task, optionally under a parent
 * object. The constructor picks the parent task, ties a task card view model and an attachments
 * manager to each other, loads the parent's task-attachment relations, pre-fills attributes from
 * the parent and the current person's main position, and only then creates the card. Attachment
 * edits travel both ways: collection changes in the manager are forwarded to the card, and a set
 * reported by a card extension replaces the manager's contents. Submitting validates the card and
 * runs `_submitCommandCore`, which subclasses may replace after this constructor. The same command
 * also produces the serialized change used for templates.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.Client.ObjectCard;
using Welletec.Pilot.Client.TasksNext.Dialogs.Commands;
using Welletec.Pilot.Client.TasksNext.TaskObjectCard;
using Welletec.Pilot.Client.TasksNext.TasksListBase;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataModifier.NextTasks;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.TasksNext.Dialogs
{
    class CreateNextTaskDialogViewModel : PropertyChangedBase, ITitleProvider, ICreateTaskModelInteraction
    {
        private readonly IViewModelContext _viewModelContext;
        private readonly IProjectionsRepository _repository;
        private readonly IAttachmentsManager _attachmentsManager;
        private readonly INextTasksList _tasksList;
        private readonly INextTask _parentTask;
        private bool _autoCompleteParentTask;
        protected readonly TaskObjectCardViewModel _taskCardViewModel;
        protected string _submitCommandCaption;
        protected string _hyperLinkText;
        protected NextTaskCommand _submitCommandCore;

        private readonly DelegateCommand _submitCommand;
        private readonly DelegateCommand _saveAsTemplateCommand;

        public CreateNextTaskDialogViewModel(INType type, IObject parent, IViewModelContext viewModelContext, INextTasksList tasksList, Guid taskId = default(Guid))
        {
            _viewModelContext = viewModelContext;
            _repository = viewModelContext.Context.GetRepository();
            _tasksList = tasksList;
            // A parent counts as the parent task only when `IsNextTask()` returns true; a null
            // parent or any other object leaves `_parentTask` null.
            _parentTask = parent?.IsNextTask() == true ? parent.ToNextTask() : null;

            _submitCommandCaption = Client.Properties.Resources.GiveTaskButtonCaption;
            _hyperLinkText = Client.Properties.Resources.SaveAsTemplate;

            _saveAsTemplateCommand = new DelegateCommand(SaveAsTemplate);

            var objectsLoader = new AsyncObjectLoader(
                new ObjectsLoader(_repository, viewModelContext.ConnectionListener, viewModelContext.DialogService.UiThreadDispatcher, OperationPriority.Low));
            _taskCardViewModel = new TaskObjectCardViewModel(viewModelContext.ObjectCardContext, new AttachmentToTaskAutoFillWorker(_repository, objectsLoader), Array.Empty<Guid>());
            _taskCardViewModel.IsValidInputChanged += OnIsValidInputChanged;
            _taskCardViewModel.OnAttachmentsChangedFromExtension += OnAttachmentsChangedFromExtension;

            Type = type;
            // A default (all-zero) Guid argument means no id was supplied, so a fresh one is
            // generated.
            CurrentTaskId = taskId == default(Guid) ? Guid.NewGuid() : taskId;
            _attachmentsManager = new AttachmentsManager(viewModelContext, Guid.Empty, _taskCardViewModel);
            // The handler is subscribed before `SetAttachments` loads the parent's attachments, so
            // those additions are forwarded to the card too.
            _attachmentsManager.Attachments.CollectionChanged += TaskAttachmentsCollectionChanged;
            SetAttachments(parent);
            _submitCommandCore = new CreateTaskCommand(viewModelContext.Context, this, parent);
            // The can-execute lambda reads `_submitCommandCore` on every query, so a command that
            // a subclass assigns after this constructor is the one consulted.
            _submitCommand = new DelegateCommand(Submit, () => _submitCommandCore.CanExecute());
            Dictionary<string, DValue> attrValues = GetInitAttributes(parent, type, viewModelContext.Context.GetRepository().CurrentPerson().MainPosition());
            _taskCardViewModel.CreateCard(type, CurrentTaskId, null, parent, attrValues);
        }

        /// <summary>
        /// Replaces the whole attachment set: everything currently held is removed first, then the
        /// ids supplied by the extension are loaded.
        /// </summary>
        private void OnAttachmentsChangedFromExtension(object sender, TaskAttachmentsChangedFromExtensionEventArgs e)
        {
            _attachmentsManager.RemoveAttachmentsCommand.Execute(_attachmentsManager.Attachments);
            _attachmentsManager.LoadAttachments(e.NewAttachmentsIds);
        }

        private void TaskAttachmentsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _taskCardViewModel.OnTaskAttachmentsChanged(TaskAttachmentsValueChangedEventArgs.ToTaskAttachmentsValueChangedEventArgs(e, _attachmentsManager));
        }

        public INextTask ParentTask => _parentTask;

        /// <summary>
        /// Uses the value of the first card attribute flagged `ShowInTree`; if there is none, or
        /// its value is null, the type's title is used instead.
        /// </summary>
        public virtual string Title => string.Format(Client.Properties.Resources.NewTaskDialogCaption, ObjectCardViewModel.ViewModelCollection.FirstOrDefault(x => x.Attribute.ShowInTree)?.Value ?? Type.Title);

        public string HyperLinkText => _hyperLinkText;

        public INType Type { get; }

        public Guid CurrentTaskId { get; }

        public ObjectCardViewModel ObjectCardViewModel => _taskCardViewModel;

        public string SubmitCommandCaption
        {
            get => _submitCommandCaption;
            private set => _submitCommandCaption = value;
        }

        public void SetOkCommandCaption(string okCommandCaption)
        {
            SubmitCommandCaption = okCommandCaption;
        }

        #region Commands

        public ICommand SubmitCommand => _submitCommand;

        public IAttachmentsManager AttachmentsManager => _attachmentsManager;

        /// <summary>
        /// Snapshots the card's current values keyed by attribute name. When
        /// `handleNumeratorValues` is false they are returned as they are; otherwise each one is
        /// passed through numerator handling.
        /// </summary>
        public IReadOnlyDictionary<string, DValue> GetAttrValues(bool handleNumeratorValues = true)
        {
            var attributes = _taskCardViewModel.Values.ToDictionary(k => k.Key, v => v.Value.DValue);
            if (!handleNumeratorValues)
            {
                return attributes;
            }
            return CompleteNumeratorAttributes(attributes, Type, _repository);
        }

        /// <summary>
        /// Builds a new dictionary rather than editing `allAttrs`. Each entry goes through
        /// `HandleNumeratorValue` along with the full attribute set, and the handler receives
        /// `Clone()` of the stored value rather than the stored instance.
        /// </summary>
        public static Dictionary<string, DValue> CompleteNumeratorAttributes(Dictionary<string, DValue> allAttrs, INType objType, IProjectionsRepository repository)
        {
            var attributes = new Dictionary<string, DValue>();
            foreach (var attrValue in allAttrs)
            {
                var value = ObjectDialogViewModel.HandleNumeratorValue(repository, objType, allAttrs, attrValue.Key, attrValue.Value.Clone());
                attributes[attrValue.Key] = value;
            }

            return attributes;
        }

        public bool AutoCompleteParentTask
        {
            get => _autoCompleteParentTask;
            set
            {
                _autoCompleteParentTask = value;
                NotifyOfPropertyChange(nameof(AutoCompleteParentTask));
            }
        }

        public IEnumerable<IAttachment> Attachments => _attachmentsManager.Attachments;

        public ICommand SaveAsTemplateCommand => _saveAsTemplateCommand;
        #endregion

        /// <summary>
        /// False when there is no card or the card reports invalid input.
        /// </summary>
        public bool CanCreate()
        {
            return _taskCardViewModel != null && _taskCardViewModel.IsValidInput;
        }

        /// <summary>
        /// Lets the core command record its modifications into a `TaskModifierNoApply` wrapper. The
        /// changes gathered in that wrapper's `Changes` are then serialized together with the
        /// repository's types.
        /// </summary>
        public string GetSerializedChange(bool isTemplate)
        {
            var repository = _viewModelContext.Context.GetRepository();
            var changeBuilder = new TaskModifierNoApply(repository.NewNextTaskModifier());
            _submitCommandCore.Modify(changeBuilder, isTemplate: isTemplate);
            return TaskTemplateSerializer.Serialize(changeBuilder.Changes.Values, repository.GetTypes());
        }

        /// <summary>
        /// If `ValidateIsSubmitAllowed` refuses, the method returns and the command is not
        /// executed.
        /// </summary>
        protected virtual void Submit()
        {
            if (!ObjectDialogViewModel.ValidateIsSubmitAllowed(_viewModelContext, ObjectCardViewModel, Client.Properties.Resources.ObjectDialogViewTitleCreate))
            {
                return;
            }

            _submitCommandCore.Execute();
        }

        private void OnIsValidInputChanged(object sender, EventArgs e)
        {
            InvalidateState();
        }

        /// <summary>
        /// Validity can change the card's values, so `Title` is re-announced. The submit button is
        /// also told to re-query `CanExecute`.
        /// </summary>
        private void InvalidateState()
        {
            NotifyOfPropertyChange(nameof(Title));
            _submitCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The view is closed with the result first, then the created node is selected in the list;
        /// selection is skipped when no list was given.
        /// </summary>
        public void OnFinish(bool result, INObject created)
        {
            CloseView(result);
            _tasksList?.SelectNode(created.Id);
        }

        /// <summary>
        /// Example: a type has `initiator`, `deadlineDate` and `description`, and the parent has
        /// `initiator` and `deadlineDate`. The result holds `initiator` = [main position], because
        /// the parent's `initiator` is skipped as already present. It also holds the parent's
        /// `deadlineDate` converted to local time. `description` is absent because the parent lacks
        /// it. With a null parent only `initiator` can be set.
        /// </summary>
        public static Dictionary<string, DValue> GetInitAttributes(IObject parent, INType type, int currentPersonMainPosition)
        {
            var values = new Dictionary<string, DValue>();
            if (type.Attributes.Any(a => a.Name == "initiator"))
            {
                var value = new DValue
                {
                    ArrayIntValue = new[] {currentPersonMainPosition}
                };
                values["initiator"] = value;
            }
            foreach (var attribute in type.Attributes)
            {
                // Files, service attributes, a missing parent, a value the parent lacks, or an
                // attribute already set above are never copied.
                if (attribute.Type == MAttrType.attachedFile || attribute.IsService || parent == null || values.ContainsKey(attribute.Name) || parent.Attributes.TryGetValue(attribute.Name, out var value) == false)
                {
                    continue;
                }

                // The parent's value is swapped for a new `DValue` holding only the local date; a
                // null date stays null.
                if (attribute.Name == "deadlineDate")
                {
                    value = new DValue { DateValue = value.DateValue?.ToLocalTime() };
                }
                // Add cannot fail on a duplicate here: keys already present are skipped above.
                values.Add(attribute.Name, value);
            }

            return values;
        }

        /// <summary>
        /// Only relations of type `TaskAttachments` are loaded; a null parent loads nothing.
        /// </summary>
        private void SetAttachments(IObject parent)
        {
            if (parent is null)
            {
                return;
            }

            var attachmentsIds = parent.Relations.Where(x => x.Type == RelationType.TaskAttachments).Select(x => x.TargetId);
            _attachmentsManager.LoadAttachments(attachmentsIds);
        }

        /// <summary>
        /// Serializes the current card as a template change and opens the template management
        /// dialog with that string.
        /// </summary>
        private void SaveAsTemplate()
        {
            var serializedChange = GetSerializedChange(true);
            var vm = new TaskTemplatesManagementViewModel(_viewModelContext, serializedChange);
            _viewModelContext.DialogService.ShowDialog(vm);
        }

        public override string ToString()
        {
            return "AUIDNextTasksEdit";
        }
    }
}
