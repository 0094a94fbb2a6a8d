/*
 * Builds the object card for one workflow step: a task card whose executor is fixed to the
 * position held in Executor, whose attachments live in an AttachmentsManager, and whose
 * "deadlineDate" attribute gets its own control. Deadline values from attribute auto-fill and from
 * user edits are written into Executor as Deadline, DeadlineDays and IsRelativeDeadline. The
 * relative flag travels upward: WorkflowItemDeadlineDateTimeViewModel raises
 * OnIsRelativeDeadlineChanged, the extended card control relays it with the same sender, and the
 * card copies it to Executor. Executor must be assigned before the card is created, because
 * context initialisation and deadline control creation both read it. A template selector gives the
 * "deadlineDate" DateTime attribute a dedicated editor template.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.Client.TasksNext.TaskObjectCard;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.ObjectCard;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.ClientCore.ObjectCard.DateTimeView;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.ClientCore.ObjectCard.ExtendedDateTime;
using Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook;
using Welletec.Pilot.ClientCore.ObjectCard.Tools;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.Client.ObjectCard;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.DateTimeView;
using DateTimeViewModel = Welletec.Pilot.ClientCore.ObjectCard.DateTimeView.DateTimeViewModel;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Workflow
{
    using DataModifier = global::Welletec.Pilot.DataModifier;

    /// <summary>
    /// Specialises the task card so that the executor attribute is hidden and injected from
    /// Executor, and deadline edits are mirrored into Executor.
    /// </summary>
    public class WorkflowItemObjectCardViewModel : TaskObjectCardViewModel, IWorkflowItemObjectCardViewModel
    {
        private byte[] _typeIcon;
        private string _typeTitle;

        /// <summary>
        /// The base receives an empty Guid array, and the attachments manager starts with
        /// Guid.Empty. Every later change to the attachment collection is forwarded to
        /// OnTaskAttachmentsChanged.
        /// </summary>
        public WorkflowItemObjectCardViewModel(IViewModelContext viewModelContext, IAttachmentToTaskAutoFillWorker attachmentToTaskAutoFill)
            : base(viewModelContext.ObjectCardContext, attachmentToTaskAutoFill, Array.Empty<Guid>())
        {
            AttachmentsManager = new AttachmentsManager(viewModelContext, Guid.Empty, this);
            AttachmentsManager.Attachments.CollectionChanged += AttachmentsCollectionChanged;
        }

        protected override bool ShowExecutorAttribute => false;

        /// <summary>
        /// Read without null checks by deadline filling, context initialisation and deadline
        /// control creation, so it must be set before CreateCard runs.
        /// </summary>
        public WorkflowExecutorItem Executor { get; set; }

        public IAttachmentsManager AttachmentsManager { get; }

        /// <summary>
        /// Base state is cleared first, then every attachment is removed through the manager, so
        /// the collection-changed forwarding also reports the removals.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            AttachmentsManager.RemoveAttachments(AttachmentsManager.Attachments);
        }

        /// <summary>
        /// Either list may be null, in which case that kind of attachment is skipped.
        /// </summary>
        public void LoadAttachments(List<INodeViewModel> objects, List<string> paths)
        {
            if (objects != null)
            {
                AttachmentsManager.AddObjectAttachments(objects);
            }

            if (paths != null)
            {
                AttachmentsManager.AddFileAttachments(paths);
            }
        }

        /// <summary>
        /// Only the four deadline attribute names are handled; any other name is ignored. For
        /// example, "wdRelativeDeadline" with a long 5 marks the deadline as relative and sets 5
        /// working days, while "relativeDeadlineDays" marks it relative and then falls through to
        /// the split parse. "deadlineDate" goes straight to the parse.
        /// </summary>
        protected override void FillTaskRelatedAttrs(string attributeName, object value)
        {
            var isRelativeDeadlineAttr = attributeName == "relativeDeadlineDays";
            var isAbsoluteDeadlineAttr = attributeName == "deadlineDate";
            var isWdRelativeDeadlineAttr = attributeName == "wdRelativeDeadline";
            var isWdDeadlineTemplateAttr = attributeName == "wdDeadlineTemplate";

            if (isWdRelativeDeadlineAttr ||
                isRelativeDeadlineAttr ||
                isAbsoluteDeadlineAttr ||
                isWdDeadlineTemplateAttr)
            {
                if (isWdRelativeDeadlineAttr ||
                    isRelativeDeadlineAttr)
                {
                    FillSetIsRelativeDeadlineFlag();
                }

                if (isWdRelativeDeadlineAttr ||
                    isWdDeadlineTemplateAttr)
                {
                    // A non-long value for a working-day attribute changes nothing, but the method
                    // still returns.
                    if (value is long v)
                    {
                        Executor.DateTimeViewModel.SetDeadlineInWorkingDays(v);
                    }

                    // The early return keeps working-day values away from the DeadlineSplit
                    // parsing below.
                    return;
                }

                // A null value is passed on as a null string; when Parse yields null, no deadline
                // is set.
                var d = DataModifier.DeadlineSplit.Parse(value?.ToString());
                if (d != null)
                {
                    var deadline = DataModifier.DeadlineSplitCalculator.GetNewDeadlineFromNow(d);
                    // The computed deadline is converted to local time before it reaches the
                    // executor's date view model.
                    Executor.DateTimeViewModel.SetDeadLine(deadline.ToLocalTime());
                }
            }
        }

        public override void ReloadResponsibleControl(int[] initValue)
        {
            // Прокидываем пустой метод, исполнитель это текущая должность, поэтому перезагружать его не нужно
        }

        /// <summary>
        /// The executor is supplied through the context instead, so its attribute is never shown as
        /// an editable control.
        /// </summary>
        protected override IEnumerable<INAttribute> GetVisibleAttributes()
        {
            return base.GetVisibleAttributes().Where(a => a.Name != "executor");
        }

        protected override void InitializeObjectCardContext(Guid currentObjectId, IEnumerable<INAttribute> attributes, IObject parent)
        {
            base.InitializeObjectCardContext(currentObjectId, attributes, parent);

            // Runs after base initialisation so the executor value is present in the context as a
            // one-element array of the position id.
            ObjectCardContext.AttributesValues.Add("executor", new[] { Executor.PositionId });
        }

        /// <summary>
        /// Marks both Executor and the deadline control as relative. Setting the control's flag
        /// raises OnIsRelativeDeadlineChanged back into this card, but Executor already holds true,
        /// so nothing is written again.
        /// </summary>
        private void FillSetIsRelativeDeadlineFlag()
        {
            Executor.IsRelativeDeadline = true;

            // The cast holds because this control always builds a
            // WorkflowItemDeadlineDateTimeViewModel in CreateDateTimeViewModel.
            if (ViewModelCollection.FirstOrDefault(x => x.Attribute.Name == "deadlineDate") is
                    WorkflowItemDeadlineExtendedDateTimeCardControlViewModel deadLineCardControl)
            {
                ((WorkflowItemDeadlineDateTimeViewModel)deadLineCardControl.DateTimeViewModel).IsRelativeDeadline = true;
            }
        }

        public Task LoadAttachmentsAsync(List<Guid> attachments) => AttachmentsManager.LoadAttachmentsAsync(attachments);

        /// <summary>
        /// Copies the icon and title into notifying properties so that bound views refresh.
        /// </summary>
        public void SetNewType(INType type)
        {
            TypeIcon = type.Icon;
            TypeTitle = type.Title;
        }


        /// <summary>
        /// Executor is updated only when the value really differs. A NewValue that is not a
        /// DateTime becomes a null deadline, and DeadlineDays is taken from the sender's date view
        /// model when the sender is an extended date control.
        /// </summary>
        protected override void DeadlineCardControlViewModelValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (!Equals(Executor.Deadline, e.NewValue))
            {
                Executor.Deadline = e.NewValue as DateTime?;
                var deadlineCardControlViewModel = sender as ExtendedDateTimeCardControlViewModel;
                if (deadlineCardControlViewModel != null)
                {
                    Executor.DeadlineDays = deadlineCardControlViewModel?.DateTimeViewModel.DeadlineDays;
                }
            }
        }

        private void OnIsRelativeDeadlineChanged(object sender, EventArgs e)
        {
            // The sender is the date view model itself, because the extended control relays the
            // event with the original sender.
            var isRelativeDeadline = ((WorkflowItemDeadlineDateTimeViewModel)sender).IsRelativeDeadline;

            if (!Equals(Executor.IsRelativeDeadline, isRelativeDeadline))
            {
                Executor.IsRelativeDeadline = isRelativeDeadline;
            }
        }

        protected override ExtendedDateTimeCardControlViewModel CreateDeadlineCardControlViewModel(
            INAttribute attribute,
            IReadOnlyDictionary<string, DValue> initAttrsSource,
            INType type,
            object initValue,
            bool isEditMode,
            bool isReadOnlyAttribute)
        {
            // DateTime.MaxValue as the initial value is treated as no deadline and replaced by
            // null.
            initValue = initValue != null && Equals(initValue, DateTime.MaxValue) ? null : initValue;


            // Relative deadlines are allowed only when the executors manager Index is greater than
            // 1; for example, Index 1 passes false.
            var deadlineCardControlViewModel = new WorkflowItemDeadlineExtendedDateTimeCardControlViewModel(
                attribute, initAttrsSource, type, initValue, isReadOnlyAttribute, _viewModelContext, this, this, this, isEditMode,
                Executor.IsRelativeDeadline, Executor.WorkflowExecutorsManager.Index > 1);

            // An initial value is pushed into Executor through the same handler with a null old
            // value. This happens before subscribing, so the handler runs exactly once for it.
            if (deadlineCardControlViewModel.Value != null)
            {
                DeadlineCardControlViewModelValueChanged(deadlineCardControlViewModel,
                    new ValueChangedEventArgs(null, deadlineCardControlViewModel.Value, attribute));
            }

            deadlineCardControlViewModel.ValueChanged += DeadlineCardControlViewModelValueChanged;
            // Subscribed after construction, so the flag set inside the control's constructor does
            // not reach this card.
            deadlineCardControlViewModel.OnIsRelativeDeadlineChanged += OnIsRelativeDeadlineChanged;

            return deadlineCardControlViewModel;
        }

        public byte[] TypeIcon
        {
            get => _typeIcon;
            set
            {
                _typeIcon = value;
                NotifyOfPropertyChange(nameof(TypeIcon));
            }
        }

        public string TypeTitle
        {
            get => _typeTitle;
            set
            {
                _typeTitle = value;
                NotifyOfPropertyChange(nameof(TypeTitle));
            }
        }

        /// <summary>
        /// A plugin change to "attachments" replaces the whole set. A value that is not a Guid
        /// array becomes empty, which removes every attachment. The work is queued on the UI
        /// dispatcher, and the early return keeps the base handler from also processing it.
        /// </summary>
        protected override void ExtensionModifierValueChanged(object sender, Welletec.Pilot.PluginLoader.ClientHost.ObjectCard.PluginAttributeChangeEventArgs e)
        {
            if (e.Name == "attachments")
            {
                var newAttachmentsIds = e.Value as Guid[] ?? Array.Empty<Guid>();

                _viewModelContext.DialogService.UiThreadDispatcher.BeginInvoke(() =>
                {
                    AttachmentsManager.RemoveAttachmentsCommand.Execute(AttachmentsManager.Attachments);
                    AttachmentsManager.LoadAttachments(newAttachmentsIds, null);
                });
                return;
            }
            base.ExtensionModifierValueChanged(sender, e);
        }

        /// <summary>
        /// Translates the collection change into task-attachment event arguments using the manager.
        /// </summary>
        private void AttachmentsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnTaskAttachmentsChanged(TaskAttachmentsValueChangedEventArgs.ToTaskAttachmentsValueChangedEventArgs(e, AttachmentsManager));
        }

        #region IWorkflowItemObjectCardViewModel methods

        /// <summary>
        /// Exposes the base ValuesChanged event through the interface without a separate event
        /// field.
        /// </summary>
        event EventHandler<EventArgs> IWorkflowItemObjectCardViewModel.ValuesChanged
        {
            add { base.ValuesChanged += value; }
            remove { base.ValuesChanged -= value; }
        }

        /// <summary>
        /// Both interface CreateCard overloads forward unchanged to the matching base overloads.
        /// </summary>
        void IWorkflowItemObjectCardViewModel.CreateCard(INType type, Guid currentObjectId, IObject editedObject, IObject parent, bool isReadOnly) =>
            base.CreateCard(type, currentObjectId, editedObject, parent, isReadOnly);

        void IWorkflowItemObjectCardViewModel.CreateCard(INType type, Guid currentObjectId, IObject editedObject, IObject parent,
                                                         IReadOnlyDictionary<string, DValue> initAttributes, bool isReadOnly) =>
            base.CreateCard(type, currentObjectId, editedObject, parent, initAttributes, isReadOnly);

        #endregion
    }

    /// <summary>
    /// Deadline card control that carries the relative-deadline flag and counts a change of that
    /// flag as a data change.
    /// </summary>
    internal class WorkflowItemDeadlineExtendedDateTimeCardControlViewModel : ExtendedDateTimeCardControlViewModel
    {
        public event EventHandler OnIsRelativeDeadlineChanged;

        /// <summary>
        /// Captured after the constructor applies its flag, so GetIsDataChanged detects only later
        /// toggles.
        /// </summary>
        private readonly bool _originalIsRelativeDeadline;

        public WorkflowItemDeadlineExtendedDateTimeCardControlViewModel(
            INAttribute attribute,
            IReadOnlyDictionary<string, DValue> initAttrsSource,
            INType type,
            object initValue,
            bool isReadOnly,
            IObjectCardViewModelContext viewModelContext,
            IObjectCardAutoFill autoFill,
            IAttributeValueChangedNotifier attributeValueChangedNotifier,
            IChildDialogOpenOwner childDialogOpenOwner,
            bool editMode,
            bool isRelativeDeadline,
            bool allowRelativeDeadline)
            : base(attribute, initAttrsSource, type, initValue, isReadOnly, null, viewModelContext, autoFill, attributeValueChangedNotifier, childDialogOpenOwner, editMode)
        {
            // Setting IsRelativeDeadline here also sets EnableDaysOnly and raises the date view
            // model's event before any card handler is attached.
            WorkflowItemDeadlineViewModel.AllowRelativeDeadline = allowRelativeDeadline;
            WorkflowItemDeadlineViewModel.IsRelativeDeadline = isRelativeDeadline;

            _originalIsRelativeDeadline = WorkflowItemDeadlineViewModel.IsRelativeDeadline;
        }

        /// <summary>
        /// Uses the attribute's working calendar parameters and format. Past dates are allowed
        /// unless AllowPastDates is explicitly false, so a null setting allows them.
        /// </summary>
        protected override DateTimeViewModel CreateDateTimeViewModel()
        {
            var calendarResolver = new WorkingCalendarParamsFactory(_viewModelContext.CalendarObserver, Attribute);
            var additionalParams = calendarResolver.Create(InitAttrsSource);

            var viewModel = new WorkflowItemDeadlineDateTimeViewModel(_viewModelContext, Value as DateTime?, this,
                Attribute.Title, () => IsReadOnly, DateTimePickerFormatStringConverter.Convert(Attribute.ParsedConfiguration().Format),
                Attribute.ParsedConfiguration().DateTimeAttributeConfiguration.AllowPastDates != false, additionalParams);

            viewModel.OnIsRelativeDeadlineChanged += OnIsRelativeDeadlineChangedHandler;

            // Lets the date view model react to other attribute changes in the card.
            _attributeValueChangedNotifier.AttributeValueChanged += viewModel.AttributeInCardChanged;

            return viewModel;
        }

        /// <summary>
        /// Relays with the original sender and null arguments; the card's handler depends on that
        /// sender being the date view model.
        /// </summary>
        private void OnIsRelativeDeadlineChangedHandler(object sender, EventArgs e)
        {
            OnIsRelativeDeadlineChanged?.Invoke(sender, null);
        }

        /// <summary>
        /// Reports a change when base data changed or the relative flag differs from its value at
        /// construction.
        /// </summary>
        protected override bool GetIsDataChanged()
        {
            return base.GetIsDataChanged() || WorkflowItemDeadlineViewModel.IsRelativeDeadline != _originalIsRelativeDeadline;
        }

        /// <summary>
        /// Typed view of the base DateTimeViewModel, valid because CreateDateTimeViewModel always
        /// returns this type.
        /// </summary>
        public WorkflowItemDeadlineDateTimeViewModel WorkflowItemDeadlineViewModel => (WorkflowItemDeadlineDateTimeViewModel)DateTimeViewModel;

        /// <summary>
        /// In multi-selection, one twin that disallows relative deadlines turns it off here too;
        /// this path never turns it back on.
        /// </summary>
        public override void OnTwinViewModelAddedToMultiSelection(ICardControlViewModel twinViewModel)
        {
            base.OnTwinViewModelAddedToMultiSelection(twinViewModel);

            if ((twinViewModel as WorkflowItemDeadlineExtendedDateTimeCardControlViewModel)?.DateTimeViewModel is WorkflowItemDeadlineDateTimeViewModel twinViewModelDataTimeViewModel
                && twinViewModelDataTimeViewModel.AllowRelativeDeadline == false)
            {
                WorkflowItemDeadlineViewModel.AllowRelativeDeadline = false;
            }
        }
    }

    /// <summary>
    /// Date view model that adds the relative-deadline flags and restricts input to days while
    /// relative.
    /// </summary>
    internal class WorkflowItemDeadlineDateTimeViewModel : DateTimeViewModel
    {
        public event EventHandler OnIsRelativeDeadlineChanged;

        private bool _isRelativeDeadline;
        private bool _allowRelativeDeadline;

        public WorkflowItemDeadlineDateTimeViewModel(
            IObjectCardViewModelContext context, DateTime? deadline, IDateTimeViewModelHost viewModelHost, string caption, Func<bool> isReadonly, string formatString, bool allowPastDates, IWorkingCalendarParams calendarParams)
            : base(context, deadline, viewModelHost, caption, true, true, isReadonly, formatString, allowPastDates, calendarParams)
        {
        }

        public bool AllowRelativeDeadline
        {
            get => _allowRelativeDeadline;
            set
            {
                _allowRelativeDeadline = value;
                NotifyOfPropertyChange(nameof(AllowRelativeDeadline));
            }
        }

        /// <summary>
        /// The setter raises the property change, updates EnableDaysOnly and fires
        /// OnIsRelativeDeadlineChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public bool IsRelativeDeadline
        {
            get => _isRelativeDeadline;
            set
            {
                _isRelativeDeadline = value;
                NotifyOfPropertyChange(nameof(IsRelativeDeadline));

                EnableDaysOnly = IsRelativeDeadline;

                OnIsRelativeDeadlineChanged?.Invoke(this, null);
            }
        }
    }

    /// <summary>
    /// Picks the workflow deadline editor for the deadline attribute and falls back to the base
    /// selector for everything else.
    /// </summary>
    internal class WorkflowCardEditorTemplateSelector : CardEditorTemplateSelector
    {
        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            // A null item casts to null and yields no template.
            var cardControlViewModel = (CardControlViewModel)item;
            if (cardControlViewModel == null)
            {
                return null;
            }

            // Both the DateTime type and the "deadlineDate" name must match; a DateTime attribute
            // with another name uses the base templates.
            if (cardControlViewModel.Attribute.Type == MAttrType.DateTime &&
                cardControlViewModel.Attribute.Name == "deadlineDate")
            {
                return TaskCardEditorTemplates.Instance.WorkflowItemDeadlineDateEditTemplate;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
