/*
 * Drives a dialog for creating a workflow, as a sub-workflow when a parent is given, or for
 * editing an existing one. Both public constructors chain to a private one that sets up shared
 * services and commands. Each then picks the command that performs the submit, builds the workflow
 * card and the stage/executor view model, and wires their events. Validity or stage changes call
 * Invalidate, which refreshes the title and the submit button state. Executor selection swaps
 * DetailsViewModel between nothing, a shared attachments view, one task card or a combined card.
 * Submit first runs any extension validators and then executes the chosen command.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.TasksNext.TasksListBase;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.ObjectCard;
using Welletec.Pilot.ClientCore.ObjectCard.DateTimeView;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK.ObjectCard;
using Welletec.Pilot.VisualElements.Dialogs;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Xaml.Behaviors.Core;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.Client.Controls.ObjectCard.MultiObjectCard;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.TasksNext.Dialogs.TaskDialogs;
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Workflow;
using Welletec.Pilot.Client.TasksNext.TaskObjectCard;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Client.TasksNext.Dialogs.Commands;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.DataModifier.NextTasks;

namespace Welletec.Pilot.Client.TasksNext.Dialogs
{
    /// <summary>
    /// Acts as the interaction host for the submit commands and the workflow view model, which
    /// receive this instance and read stages, attributes and attachments back through it.
    /// </summary>
    internal class WorkflowDialogViewModel : PropertyChangedBase, IDateTimeViewModelHost,
        Welletec.Pilot.VisualElements.Controls.Windows.ITitleProvider,
        ICreateWorkflowModelInteraction, IAttrsSource, ITypeIconProvider
    {
        private readonly IViewModelContext _viewModelContext;
        private readonly IProjectionsRepository _repository;
        private readonly INextTasksList _tasksList;
        private readonly WorkflowDialogs.WorkflowCardViewModel _workflowCardViewModel;
        private readonly Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Workflow.WorkflowViewModel _workflowViewModel;
        private IObjectCard _detailsViewModel;
        private readonly ICommand _saveAsTemplateCommand;

        protected string _title;
        protected string _saveAsHyperlinkText;
        protected string _submitCommandCaption;
        private readonly DelegateCommand _submitCommand;
        /// <summary>
        /// Assigned only by the public constructors; the submit command's CanExecute reads it, so
        /// it must be set before the button state is queried.
        /// </summary>
        protected NextTaskCommand _submitCommandCore;
        /// <summary>
        /// Each instance starts with a fresh id; the create constructor replaces it only when a
        /// non-default id is passed, while the edit path uses the edited object's own id for the
        /// card.
        /// </summary>
        public Guid CurrentWorkflowId { get; } = Guid.NewGuid();

        public WorkflowDialogViewModel(INType type, IObject parent,
            IViewModelContext viewModelContext, INextTasksList tasksList, Guid workflowId = default(Guid))
            : this(viewModelContext, tasksList)
        {
            if (workflowId != default(Guid))
            {
                CurrentWorkflowId = workflowId;
            }
                
            _title = Client.Properties.Resources.NewWorkflowCaption;
            // A non-null parent selects the sub-workflow command; the cast gives both branches of
            // the conditional a common type.
            _submitCommandCore = parent != null
                ? new CreateSubWorkflowCommand(parent, type, viewModelContext.Context, this)
                : (NextTaskCommand)new CreateWorkflowCommand(type, viewModelContext.Context, this);

            // Minimum-priority loader that feeds the worker filling task attachments
            // automatically.
            var attachmentLoader = new AsyncObjectLoader(new ObjectsLoader(_repository, viewModelContext.ConnectionListener,
                viewModelContext.DialogService.UiThreadDispatcher, OperationPriority.Min));

            _workflowCardViewModel = new WorkflowDialogs.WorkflowCardViewModel(viewModelContext.ObjectCardContext, new AttachmentToTaskAutoFillWorker(_repository, attachmentLoader));
            _workflowCardViewModel.IsValidInputChanged += OnIsValidInputChanged;
            _workflowCardViewModel.OnAttachmentsChangedFromExtension += OnAttachmentsChangedFromExtension;
            // The current person's main position is passed on so initial attribute values can be
            // derived from it.
            var mainPosition = _viewModelContext.Context.GetRepository().CurrentPerson().MainPosition();

            var initAttributes = CreateNextTaskDialogViewModel.GetInitAttributes(parent, type, mainPosition);

            // Creates an empty card keyed by CurrentWorkflowId with no existing object, seeded
            // with the computed initial attributes.
            _workflowCardViewModel.CreateCard(type, CurrentWorkflowId, null, parent, initAttributes, false);
            _workflowViewModel = new Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Workflow.WorkflowViewModel(type, this, viewModelContext, Invalidate, true);
            _workflowViewModel.SelectedExecutorsChanged += OnSelectedExecutorsChanged;

            this.Type = type;

            // Files related to the parent are preloaded as attachments of the new workflow.
            SetAttachmentsFromParent(parent);
        }

        public WorkflowDialogViewModel(IObject editingObject, IObject parent,
            IViewModelContext viewModelContext, INextTasksList tasksList)
            : this(viewModelContext, tasksList)
        {
            // Editing targets the existing object by id and gets the UI dispatcher to marshal its
            // work.
            _submitCommandCore = new EditWorkflowCommand(editingObject.Id, viewModelContext.Context, this, viewModelContext.DialogService.UiThreadDispatcher);

            var attachmentLoader = new AsyncObjectLoader(new ObjectsLoader(_repository, viewModelContext.ConnectionListener,
                viewModelContext.DialogService.UiThreadDispatcher, OperationPriority.Min));

            _workflowCardViewModel = new WorkflowDialogs.WorkflowCardViewModel(viewModelContext.ObjectCardContext, new AttachmentToTaskAutoFillWorker(_repository, attachmentLoader));
            _workflowCardViewModel.IsValidInputChanged += OnIsValidInputChanged;
            // The card is filled from the edited object and gets no initial attributes.
            _workflowCardViewModel.CreateCard(editingObject.Type, editingObject.Id, editingObject, parent, null, false);
            _workflowViewModel = new Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Workflow.WorkflowViewModel(editingObject.Type, this, viewModelContext, Invalidate, false);
            _workflowViewModel.SelectedExecutorsChanged += OnSelectedExecutorsChanged;
            // Rebuilds the stage list from the object being edited so existing executors appear in
            // the dialog.
            _workflowViewModel.ReloadStages(editingObject);

            _title = Client.Properties.Resources.WorkflowEditCaption;
            Type = editingObject.Type;
            SetAttachmentsFromParent(parent);
        }

        private WorkflowDialogViewModel(IViewModelContext viewModelContext, INextTasksList tasksList)
        {
            _viewModelContext = viewModelContext;
            _repository = viewModelContext.Context.GetRepository();
            _tasksList = tasksList;

            _saveAsTemplateCommand = new DelegateCommand(SaveAsTemplate);
            _saveAsHyperlinkText = Client.Properties.Resources.SaveAsTemplate;
            // CanExecute is delegated lazily, so the lambda sees whichever command a public
            // constructor assigned later.
            _submitCommand = new DelegateCommand(Submit, () => _submitCommandCore.CanExecute());
        }

        public IViewModelContext Context => _viewModelContext;
        /// <summary>
        /// Uses the value of the first card attribute shown in the tree; if there is none or its
        /// value is null, the type title is used, e.g. "&lt;caption&gt; - Contract review" versus
        /// "&lt;caption&gt; - &lt;type title&gt;".
        /// </summary>
        public virtual string Title =>
            $"{_title} - {_workflowCardViewModel.ViewModelCollection.FirstOrDefault(x => x.Attribute.ShowInTree)?.Value ?? Type.Title}";
        public string SaveAsHyperlinkText => _saveAsHyperlinkText;
        public INType Type { get; }
        public IEnumerable<IWorkflowStageViewModel> Stages => _workflowViewModel.Stages;
        public IList<WorkflowExecutorItem> RemovedTasks => _workflowViewModel.RemovedExecutors;
        private List<INodeViewModel> _attachmentNodes = new List<INodeViewModel>();
        private List<string> _attachmentFileList = new List<String>();
        public IReadOnlyDictionary<string, DValue> GetAttrValues(bool handleNumeratorValues = true)
        {
            // Builds a key-to-DValue snapshot of the current card values.
            var attributes = _workflowCardViewModel.Values.ToDictionary(k => k.Key, v => v.Value.DValue);
            if (!handleNumeratorValues)
                return attributes;

            // Numerator attributes are completed against the type and repository only when
            // requested; otherwise the raw snapshot is returned.
            var completedAttributes =
                CreateNextTaskDialogViewModel.CompleteNumeratorAttributes(
                    attributes, Type, _repository);

            return completedAttributes;
        }

        public IReadOnlyList<INodeViewModel> ObjectAttachments => _attachmentNodes;
        public IReadOnlyList<string> FileAttachments => _attachmentFileList;

        protected virtual void Submit()
        {
            // Extension validators may open a progress dialog here; a refusal or cancellation
            // stops the submit silently.
            if (!ValidateIsSubmitAllowed(Resources.ObjectDialogViewTitleCreate))
                return;
            _submitCommandCore.Execute();
        }

        /// <summary>
        /// Requires a valid card, at least one stage, no empty stage and a valid task card for
        /// every executor. Example: two stages where the second has no items returns false. Items
        /// that are not WorkflowExecutorItem count toward a stage being non-empty but are not
        /// validated.
        /// </summary>
        public bool CanCreate()
        {
            if (!_workflowCardViewModel.IsValidInput)
                return false;
            if (!_workflowViewModel.Stages.Any())
                return false;
            if (!_workflowViewModel.Stages.All(s => s.OrgUnitItems.Any()))
                return false;
            foreach (var stage in _workflowViewModel.Stages)
                foreach (var executor in stage.OrgUnitItems.OfType<WorkflowExecutorItem>())
                    if (!executor.TaskCard.IsValidInput)
                        return false;
            return true;
        }

        public ICommand SubmitCommand => _submitCommand;
        public string SubmitCommandCaption
        {
            get { return _submitCommandCaption; }
            set { _submitCommandCaption = value; }
        }
        public ICommand SaveAsTemplateCommand => _saveAsTemplateCommand;
        public ObjectCardViewModel WorkflowCardViewModel => _workflowCardViewModel;
        public Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Workflow.WorkflowViewModel WorkflowViewModel => _workflowViewModel;

        public IObjectCard DetailsViewModel
        {
            get
            {
                return _detailsViewModel;
            }
            set
            {
                // Detaching from the previous empty details view keeps the attachments handler
                // bound to the current one only; the handler's cast relies on this.
                if (_detailsViewModel is EmptyDetailsViewModel oldEmptyDetailsViewModel)
                {
                    oldEmptyDetailsViewModel.AttachmentsManager.Attachments.CollectionChanged -= WorkflowAttachmentsCollectionChanged;
                }
                _detailsViewModel = value;

                if (_detailsViewModel is EmptyDetailsViewModel newEmptyDetailsViewModel)
                {
                    newEmptyDetailsViewModel.AttachmentsManager.Attachments.CollectionChanged += WorkflowAttachmentsCollectionChanged;
                }

                NotifyOfPropertyChange(nameof(DetailsViewModel));
            }
        }

        public void SetOkCommandCaption(string okCommandCaption)
        {
            this.SubmitCommandCaption = okCommandCaption;
        }

        private void SetAttachmentsFromParent(IObject parent)
        {
            if (parent == null)
                return;

            // Only relations of type ToTypicalAttributedFile are taken; their target ids are
            // loaded as attachments.
            var ids = parent.Relations
                .Where(x=>x.Type == RelationType.ToTypicalAttributedFile)
                .Select(x => x.TargetId);
            SetAttachments(ids);
        }

        public void SetAttachments(IEnumerable<Guid> ids)
        {
            var attachmentLoader = new ObjectsLoader(_viewModelContext.Context.GetRepository(), _viewModelContext.ConnectionListener,
                _viewModelContext.DialogService.UiThreadDispatcher, OperationPriority.Min);
            // The loader callback turns each loaded object into a node and appends it to
            // _attachmentNodes, building a fresh factory and view properties per object.
            attachmentLoader.Load(ids, objects =>
            {
                foreach (var obj in objects)
                {
                    var nodeFactory = new NodeViewModelFactory();
                    var properties = new ObjectsViewProperties(
                        new PilotStorageTypeFilter(_viewModelContext.Context, _viewModelContext.DialogService.UiThreadDispatcher),
                        false, null);

                    NodeViewModel attachmentNode = nodeFactory.Create(obj, _viewModelContext, nodeFactory, DummyNodeViewModelBehavior.Factory, properties);
                    _attachmentNodes.Add(attachmentNode);
                }
            }, null);
        }

        private void WorkflowAttachmentsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Converts the raw collection change into task attachment change arguments using the
            // current empty view's attachments manager, and forwards it to the workflow card.
            _workflowCardViewModel.OnWorkflowAttachmentsChanged(
                TaskAttachmentsValueChangedEventArgs.ToTaskAttachmentsValueChangedEventArgs(e,((EmptyDetailsViewModel) _detailsViewModel).AttachmentsManager));
        }

        public string HostId => nameof(WorkflowDialogViewModel);
        /// <summary>
        /// Passed to the workflow view model as its change callback and also called on card
        /// validity changes.
        /// </summary>
        public void Invalidate()
        {
            NotifyOfPropertyChange(nameof(Title));
            _submitCommand?.RaiseCanExecuteChanged();
        }

        public void OnFinish(bool result, INObject createdObj)
        {
            // Removed executors are cleared before the view closes; the created object is then
            // selected in the task list when one is present.
            RemovedTasks.Clear();
            CloseView(result);
            _tasksList?.SelectNode(createdObj.Id);
        }

        /// <summary>
        /// Replaces the list by reference rather than copying entries.
        /// </summary>
        public void SetAttachments(List<string> fileList)
        {
            _attachmentFileList = fileList;
        }

        public void SetAttachments(List<INodeViewModel> nodes)
        {
            _attachmentNodes = nodes;
        }

        public byte[] TypeIcon => Type.Icon;
        public string TypeTitle => Type.Title;
        public string GetSerializedChange(bool isTempalte)
        {
            var repository = _viewModelContext.Context.GetRepository();
            var modifier = new TaskModifierNoApply(repository.NewNextTaskModifier());

            // Always runs the create-workflow command's Modify against a modifier that records
            // changes without applying them, even for a dialog that edits; the recorded changes
            // are then serialized with the repository's types.
            new CreateWorkflowCommand(Type, _viewModelContext.Context, this).Modify(modifier, isTempalte);

            return TaskTemplateSerializer.Serialize(modifier.Changes.Values, repository.GetTypes());
        }

        private void OnIsValidInputChanged(object sender, EventArgs e)
        {
            this.Invalidate();
        }

        private void OnSelectedExecutorsChanged(object sender, EventArgs e)
        {
            // Example cases: none selected with executors present in some stage clears the
            // details; none selected with no executors anywhere shows the shared attachments view;
            // one selected shows its task card; three selected show a combined card over their
            // three attachment managers.
            var list = _workflowViewModel.SelectedExecutors.OfType<WorkflowExecutorItem>().ToList();
            if (list.Count == 0)
            {
                if (_workflowViewModel.Stages.Any(s => s.OrgUnitItems.Any()))
                {
                    DetailsViewModel = null;
                }
                else
                {
                    // The empty view shares this instance's attachment lists and the workflow
                    // card.
                    DetailsViewModel = new EmptyDetailsViewModel(_viewModelContext, _attachmentFileList, _attachmentNodes, _workflowCardViewModel);
                }
                return;
            }

            if (list.Count == 1)
            {
                DetailsViewModel = list[0].TaskCard;
            }
            else
            {
                var multiAttachmentsManager = new MultiAttachmentsManager(
                    list.Select(x => x.TaskCard.AttachmentsManager).ToList(), _viewModelContext);

                DetailsViewModel = 
                    new WorkflowMultiObjectCard(_viewModelContext, 
                        list.Select(x => x.TaskCard).OfType<ObjectCardViewModel>().ToList(), 
                        multiAttachmentsManager);
            }
        }

        private void SaveAsTemplate()
        {
            // Serializes the workflow with the template flag set and hands the result to the
            // template management dialog.
            var serializedTemplate = GetSerializedChange(true);
            var vm = new TaskTemplatesManagementViewModel(_viewModelContext, serializedTemplate);

            _viewModelContext.DialogService.ShowDialog(vm);
        }
        public override string ToString()
        {
            return "AUIDWorkflowEditView";
        }

        private void OnAttachmentsChangedFromExtension(object sender, TaskAttachmentsChangedFromExtensionEventArgs e)
        {
            // Only applies while the shared attachments view is shown; otherwise extension changes
            // are ignored here.
            var oldEmptyDetailsViewModel = _detailsViewModel as EmptyDetailsViewModel;
            if (oldEmptyDetailsViewModel == null)
                return;
            // Existing attachments are removed before the new ids are loaded, so the view ends up
            // holding exactly the extension's set.
            oldEmptyDetailsViewModel.AttachmentsManager.RemoveAttachments(oldEmptyDetailsViewModel.AttachmentsManager.Attachments);
            oldEmptyDetailsViewModel.AttachmentsManager.LoadAttachments(e.NewAttachmentsIds,null);
            // SetAttachments adds nodes to _attachmentNodes without clearing it, so the list is
            // cleared first.
            _attachmentNodes.Clear();
            SetAttachments(e.NewAttachmentsIds);
        }

        private bool ValidateIsSubmitAllowed(string dialogTitle)
        {
            // With no registered validators, submission is allowed without opening any dialog.
            var validators = _viewModelContext.Context.GetExtensionsService().GetService<IWorkflowObjectCardValidationBeforeSubmitHandler>();
            if (!validators.Any())
                return true;
            var submitAllowed = false;
            // The dialog runs the validation synchronously and blocks until it ends; submitAllowed
            // is written from inside the callback.
            _viewModelContext.DialogService.ShowLongProcessDialogSync(dialogTitle, dialogTitle, string.Empty,
                (token) =>
                {
                    try
                    {
                        var result = ValidateAttributesBeforeSubmit(token);
                        submitAllowed = result;
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation counts as a refusal; other exceptions are not caught here.
                        submitAllowed = false;
                    }
                }, null, true);
            return submitAllowed;
        }

        /// <summary>
        /// Runs on a worker thread inside the long-process dialog. The async validation is started
        /// on the UI thread, because the validators read card contexts. This thread then blocks on
        /// the result until the validation finishes. If the validation throws, the original
        /// exception is rethrown unwrapped.
        /// </summary>
        private bool ValidateAttributesBeforeSubmit(CancellationToken token)
        {
            Task<bool> task = null;
            _viewModelContext.DialogService.OnUiThread(() =>
            {
                // Assigning inside the UI-thread call means the task is read only after OnUiThread
                // has run the delegate.
                task = ValidateAttributesBeforeSubmitAsync(token);
            });
            return task.GetAwaiter().GetResult();
        }

        private async Task<bool> ValidateAttributesBeforeSubmitAsync(CancellationToken token)
        {
            // Validators run in order and the first one returning false ends validation with
            // false.
            foreach (var validator in _viewModelContext.Context.GetExtensionsService().GetService<IWorkflowObjectCardValidationBeforeSubmitHandler>())
            {
                var workflowContext = this.WorkflowCardViewModel.ObjectCardContext;
                // One array per stage holding each executor's task card context, e.g. stages with
                // two and one executors give [[c1, c2], [c3]]; contexts are rebuilt for each
                // validator.
                var taskContexts = this.Stages.Select(
                        stage => stage.OrgUnitItems
                            .OfType<WorkflowExecutorItem>()
                            .Select(x => x.TaskCard.ObjectCardContext)
                            .ToArray())
                    .ToArray();
                if (!await validator.ValidateWorkflowObjectCardBeforeSubmitAsync(workflowContext,taskContexts, token))
                    return false;
            }
            return true;
        }
    }
}
