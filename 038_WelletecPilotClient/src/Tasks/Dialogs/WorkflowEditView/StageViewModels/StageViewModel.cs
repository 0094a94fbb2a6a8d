/*
 * Backs one stage of a workflow editor: an observable list of executors followed by a placeholder
 * item for adding one, a stage-level deadline, and commands to open the executor selector dialog
 * or remove an executor. Executors arrive from the repository (loaded read-only), from the
 * selector dialog (which rebuilds the whole list), from AddExecutorItem, or from a task template.
 * After each list change, the list is compared with the loaded baseline to set the changed flag.
 * Invalidate then refreshes the stage manager, the command states and the stage deadline, which
 * becomes the latest executor deadline. Editing the stage deadline works the other way and pushes
 * it into every item.
 */
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.DateTimeView;
#pragma warning disable 612, 618
namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    using Microsoft.Practices.Prism.Commands;

    using Welletec.Pilot.Client.Dialogs.PositionsSelector;
    using Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskExecutors;
    using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems;
    using Welletec.Pilot.ClientCore;
    using Welletec.Pilot.ProjectionsRepository;
    using Welletec.Pilot.Common;
    using Welletec.Pilot.LocalStorage;
    using Welletec.Pilot.Client.Tasks.TaskTemplates;
    using Welletec.Pilot.Theme.Tools;
    using Welletec.Pilot.VisualElements.Dialogs;
    using Welletec.Pilot.Controls.Dialogs.DialogService;
    using LocalizationResources = Welletec.Pilot.Client.LocalizationResources;
    using Welletec.Pilot.VisualElements.Tools;

    public class StageViewModel : PropertyChangedBase, IExecutorsManager, IDateTimeInvalidator
    {
        protected readonly IProjectionsRepository _repository;
        protected readonly IDialogService _dialogService;
        protected readonly IContextWrapper _context;
        protected readonly IConnectionListener _connectionListener;
        protected long _index;
        protected readonly IStageManager _stageManager;
        /// <summary>
        /// The last entry is the add-executor placeholder, so real executors are inserted at Count
        /// - 1.
        /// </summary>
        protected ObservableCollection<ExecutorItemBase> _executorItems;
        /// <summary>
        /// Set only when a deadline changes and never cleared here; IsDataChanged ORs it with
        /// _isExecutorsChanged.
        /// </summary>
        private bool _isDataChanged;
        private readonly DelegateCommand _showExecutorListCommand;
        private readonly DelegateCommand<int?> _removeExecutorCommand;
        private readonly DateTimeViewModel _dateTimeViewModel;
        private DateTime? _stageDeadline;
        /// <summary>
        /// Baseline of the items as loaded, placeholder included. The current list is compared with
        /// it, ignoring order, to set _isExecutorsChanged.
        /// </summary>
        protected List<ExecutorItemBase> _loadedExecutorItems;
        protected bool _isExecutorsChanged;

        public StageViewModel(IDialogService dialogService, IContextWrapper context, long index, IStageManager stageManager, Guid id, bool allowShowingCurrentPerson)
        {
            _repository = context.GetRepository();
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _context = context ?? throw new ArgumentNullException(nameof(context));
            // The listener is tied to the dialog service's UI dispatcher, so the constructor needs
            // a non-null dialog service before this line.
            _connectionListener = _context.GetConnectionListener(_dialogService.UiThreadDispatcher);
            _index = index;
            _stageManager = stageManager;
            Id = id;
            // The hint comes from a virtual property, so a subclass override is already used while
            // the base constructor runs.
            _showExecutorListCommand = new DelegateCommand(ShowExecutorList, CanShowExecutors) { Hint = ShowExecutorListCommandHint };
            _removeExecutorCommand = new DelegateCommand<int?>(RemoveExecutor);
            // The same placeholder instance starts both the display list and the baseline.
            var addExecutorItem = new NewExecutorItem(this, CanAddExecutors);
            _executorItems = new ObservableCollection<ExecutorItemBase> { addExecutorItem };
            _loadedExecutorItems = new List<ExecutorItemBase>() { addExecutorItem };
            _isDataChanged = false;
            _isExecutorsChanged = false;
            // One day plus 23:59:59 past today's midnight gives the last second of tomorrow,
            // 23:59:59.
            _stageDeadline = DateTime.Today + new TimeSpan(1, 23, 59, 59); // set default deadline to tomorrow
            // The editor receives this object as its invalidator, so user edits come back through
            // the explicit IDateTimeInvalidator.Invalidate. Its read-only state is read lazily
            // from IsReadonly.
            _dateTimeViewModel =  new DateTimeViewModel(_stageDeadline, this, LocalizationResources.TaskDeadlineEditorCaption, () => IsReadonly, false);
            ExecutorAutocompleteStrategy = new NewExecutorAutocompleteStrategy(_repository, this, allowShowingCurrentPerson);
        }

        protected virtual bool CanShowExecutors()
        {
            return !IsReadonly;
        }

        public event EventHandler StageDeadlineChanged;
        public event EventHandler ExecutorChanged;

        public long Index
        {
            get
            {
                return _index;
            }
            set
            {
                _index = value;
                // Caption is formatted from the index, so it is notified together with Index.
                NotifyOfPropertyChange(() => Index);
                NotifyOfPropertyChange(() => Caption);
            }
        }

        public IEnumerable<Client.Dialogs.PositionsSelector.SignatureRequests.Role> Roles { get; set; }

        public virtual string Caption
        {
            get
            {
                return string.Format(LocalizationResources.StageFormatString, _index);
            }
        }

        public virtual string ShowExecutorListCommandHint
        {
            get
            {
                return LocalizationResources.StageExecutorsHint;
            }
        }

        public virtual string ExecutorsDialogCaption
        {
            get
            {
                return LocalizationResources.TaskExecutorsDialogCaption;
            }
        }

        public IStageManager StageManager
        {
            get
            {
                return _stageManager;
            }
        }

        /// <summary>
        /// Задает и получает время окончательного дедлайна этой стадии
        /// </summary>
        public DateTime? StageDeadline
        {
            get
            {
                return _stageDeadline;
            }
            set
            {
                _stageDeadline = value;
                NotifyOfPropertyChange(() => StageDeadline);
            }
        }

        /// <summary>
        /// Генерирует событие об изменении окончательного дедлайна
        /// </summary>
        public void OnStageDeadlineChanged()
        {
            _isDataChanged = true;
            StageDeadlineChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Генерирует событие об изменении исполнителя стадии
        /// </summary>
        /// <param name="executor">Исполнитель стадии</param>
        public void OnExecutorChanged(ExecutorItem executor)
        {
            ExecutorChanged?.Invoke(this, EventArgs.Empty);
        }

        public IRaiseCanExecuteChangedCommand ShowExecutorsListCommand
        {
            get
            {
                return _showExecutorListCommand;
            }
        }

        public IRaiseCanExecuteChangedCommand RemoveExecutorCommand
        {
            get
            {
                return _removeExecutorCommand;
            }
        }

        public ObservableCollection<ExecutorItemBase> DisplayExecutorItems
        {
            get
            {
                return _executorItems;
            }
        }

        public IEnumerable<ExecutorItem> ExecutorItems
        {
            get
            {
                return _executorItems.OfType<ExecutorItem>();
            }
        }

        public bool IsDeleteButtonVisible
        {
            get
            {
                // The delete button shows only when the manager allows stage editing and the stage
                // itself is writable.
                return _stageManager.CanAddStages && !IsReadonly;
            }
        }

        public bool IsReadonly
        {
            get
            {
                return GetIsReadonly();
            }
        }

        public bool IsRoleReadonly
        {
            get
            {
                return GetIsRoleReadonly();
            }
        }

        public string ValidatorId
        {
            get
            {
                return "Stage";
            }
        }

        public Guid Id
        {
            get;
            set;
        }

        public bool IsDataChanged
        {
            get
            {
                // True after any deadline change, or while the executor list differs from what was
                // loaded.
                return this._isDataChanged || _isExecutorsChanged;
            }
        }

        public DateTimeViewModel DateTimeViewModel
        {
            get
            {
                return _dateTimeViewModel;
            }
        }

        /// <summary>
        /// Получает стратегию автодополнения для выбора нового исполнителя стадии
        /// </summary>
        public NewExecutorAutocompleteStrategy ExecutorAutocompleteStrategy { get; }

        /// <summary>
        /// Обновляет данные в представлении
        /// </summary>
        public virtual void Invalidate()
        {
            // The stage manager is refreshed first. The read-only binding and both command states
            // are then re-queried, and the stage deadline is recomputed from the executors last.
            _stageManager.Invalidate();
            NotifyOfPropertyChange(() => IsReadonly);
            _showExecutorListCommand.RaiseCanExecuteChanged();
            _removeExecutorCommand.RaiseCanExecuteChanged();
            InvalidateStageDeadline();
        }

        /// <summary>
        /// Применяет дедлайн стадии ко всем исполнителям
        /// </summary>
        void IDateTimeInvalidator.Invalidate()
        {
            // Stage deadline edits flow down to the executors here, while Invalidate derives the
            // stage deadline from them.
            ApplyDeadline();
        }

        /// <summary>
        /// Определяет, должен ли элемент стадии находиться в режиме "только для чтения"
        /// </summary>
        /// <returns> <c>true</c> если должен находиться в режиме "только для чтения", иначе — <c>false</c> </returns>
        protected virtual bool GetIsReadonly()
        {
            return _stageManager.IsReadonly;
        }

        /// <summary>
        /// Определяет, должна ли роль элемента стадии находиться в режиме "только для чтения"
        /// </summary>
        /// <returns> <c>true</c> если должен находиться в режиме "только для чтения", иначе — <c>false</c> </returns>
        protected virtual bool GetIsRoleReadonly()
        {
            return _stageManager.IsRoleReadonly;
        }

        /// <summary>
        /// Проверяет, может ли пользователь добавлять исполнителей в список 
        /// </summary>
        /// <returns> <c>true</c> если может, иначе <c>false</c> </returns>
        protected virtual bool CanAddExecutors()
        {
            return true;
        }

        public virtual void LoadExecutors(IEnumerable<Guid> executorTaskIds)
        {
            var loader = new ObjectsLoader(_repository, _connectionListener, _dialogService.UiThreadDispatcher);
            // ObjectsLoader resolves the ids and passes the resulting objects to the IObject
            // overload below; the third argument is null.
            loader.Load(executorTaskIds, LoadExecutors, null);
        }

        public virtual void LoadExecutors(IEnumerable<IObject> executors)
        {
            foreach (var executor in executors)
            {
                // Loaded executors are read-only. Each one is subscribed so its deadline edits
                // mark the stage changed, added to the baseline, and followed by its own
                // Invalidate call.
                var item = new ExecutorItem(_repository, this, executor) { IsReadonly = true };
                var viewModel = item.DateTimeViewModel;
                viewModel.DeadlineChanged += OnExecutorDeadlineChanged;
                var index = _executorItems.Count - 1;
                _executorItems.Insert(index, item);
                _loadedExecutorItems.Add(item);
                Invalidate();
            }
        }

        protected virtual ExecutorItem CreateExecutorItem(int positionId)
        {
            return new ExecutorItem(_repository, this, positionId);
        }

        /// <summary>
        /// Возвращает окончательный срок выполнения стадии
        /// </summary>
        /// <param name="executor"> Шаблон задачи исполнителя стадии</param>
        /// <returns> Дата окончательного срока выполнения стадии</returns>
        [Obsolete]
        protected DateTime? GetTemplateDeadlineDate(Executor executor)
        {
            // Null means the template sets no deadline.
            if (!executor.IsDeadlineSet)
                return null;

            // Example: DeadlineDays 2 and DeadlineTime 17:30:00 give today's midnight plus two
            // days plus 17:30:00. Only the hour, minute and second of DeadlineTime are used.
            var date = DateTime.Now.Date.AddDays(executor.DeadlineDays);
            var timeSpan = new TimeSpan(executor.DeadlineTime.Hour, executor.DeadlineTime.Minute,
                executor.DeadlineTime.Second);
            return date + timeSpan;
        }

        /// <summary>
        /// Проверяет, есть ли исполнители в стадии; если есть, то дедлайн стадии получает значение самого позднего дедлайна исполнителей
        /// </summary>
        private void InvalidateStageDeadline()
        {
            // Relies on the placeholder always being present.
            if (_executorItems.Count == 1) // отсутствуют исполнители, кроме добавляющего
                return;

            // Starting from MinValue lets the first real deadline win. A lifted comparison with a
            // null Deadline is false, so items without a deadline are skipped.
            _stageDeadline = DateTime.MinValue;

            foreach (var item in _executorItems)
            {
                if (_stageDeadline < item.Deadline)
                    StageDeadline = item.Deadline;
            }

            // Example: executor deadlines of 10:00 and 18:00 on one day give 18:00; if no item had
            // a deadline, the stage deadline becomes null. The editor is then synced to the
            // result.
            if (_stageDeadline == DateTime.MinValue)
                StageDeadline = null;
            _dateTimeViewModel.Update(_stageDeadline);
        }

        private void ApplyDeadline()
        {
            // Every item, the placeholder included, is overwritten with the editor's value, and
            // then StageDeadlineChanged is raised and the data is marked changed.
            StageDeadline = _dateTimeViewModel.Deadline;

            foreach (var item in _executorItems)
            {
                item.Deadline = StageDeadline;
            }
            OnStageDeadlineChanged();
        }

        protected virtual void ShowExecutorList()
        {
            var view = new PositionsSelectorView();
            var model = CreateExecutorSelectorViewModel();
            view.DataContext = model;
            var options = new DialogOptions(ExecutorsDialogCaption);
            var result = _dialogService.ShowDialog(view, options);
            // Only an explicit true continues; false or null leaves the list untouched.
            if (result != true)
                return;

            // The whole list is rebuilt from the dialog's result, so each new item gets its own
            // deadline handler.
            DisplayExecutorItems.Clear();
            // The dialog's executors are snapshotted with ToList before the display list is
            // refilled.
            foreach (TaskExecutorViewModel tevm in model.Executors.ToList())
            {
                var item = CreateExecutorItem(tevm.PositionId);
                FillExecutorItemFromViewModel(item, tevm);
                item.DateTimeViewModel.DeadlineChanged += OnExecutorDeadlineChanged;
                DisplayExecutorItems.Add(item);
            }
            // A fresh placeholder is appended so that it stays last.
            DisplayExecutorItems.Add(new NewExecutorItem(this, CanAddExecutors));
            _isExecutorsChanged = !_executorItems.SequenceEqualIgnoreOrder(_loadedExecutorItems);
            Invalidate();
        }

        /// <summary>
        /// Добавляет исполнителя в список из шаблона задачи
        /// </summary>
        /// <param name="participant"> Исполнитель шаблона задачи</param>
        [Obsolete]
        public void AddExecutorFromTemplate(Participant participant)
        {
            // The index is taken before inserting, so the new item lands just before the
            // placeholder.
            var index = _executorItems.Count - 1;
            var item = CreateExecutorItem(participant.PositionId);
            var dataContext = item.DateTimeViewModel;
            dataContext.DeadlineChanged += OnExecutorDeadlineChanged;
            // The base FillExecutorItemFromTemplate throws NotSupportedException, so this method
            // works only in a subclass that overrides it.
            FillExecutorItemFromTemplate(item, participant);
            _executorItems.Insert(index, item);
            Invalidate();
        }

        /// <summary>
        /// Создает ViewModel для диалогового окна на создание списка исполнителей стадии
        /// </summary>
        /// <returns>ViewModel для диалогового окна со списком исполнителей стадии</returns>
        protected virtual TaskExecutorsSelectorViewModel CreateExecutorSelectorViewModel()
        {
            // Seeds the dialog with each current executor's position, deadline and
            // relative-deadline flag.
            var executorItems = ExecutorItems
                .Select(x => new ExecutorItemInfo(x.ExecutorPositionId, x.Deadline, x.IsRelativeDeadline));
            return new TaskExecutorsSelectorViewModel(_context, executorItems);
        }

        /// <summary>
        /// Заполняет IExecutorItem из TaskExecutorViewModel
        /// </summary>
        /// <param name="item">IExecutorItem, который заполняется из TaskExecutorViewModel</param>
        /// <param name="taskExecutorViewModel">TaskExecutorViewModel, из которого берутся данные</param>
        protected virtual void FillExecutorItemFromViewModel(ExecutorItem item, TaskExecutorViewModel taskExecutorViewModel)
        {
            item.Deadline = taskExecutorViewModel.Deadline;
            // A null relative flag from the dialog counts as not relative.
            item.IsRelativeDeadline = taskExecutorViewModel.IsRelativeDeadline == true;
        }

        /// <summary>
        /// Заполняет IExecutorItem из элемента шаблона задачи Participant
        /// </summary>
        /// <param name="item">IExecutorItem, который заполняется из элемента шаблона задачи Participant</param>
        /// <param name="participant">Participant, из которого берутся данные</param>
        [Obsolete]
        protected virtual void FillExecutorItemFromTemplate(ExecutorItemBase item, Participant participant)
        {
            // Subclasses that support templates must override this; the base only throws.
            throw new NotSupportedException();
        }

        protected void OnExecutorDeadlineChanged(object sender, EventArgs e)
        {
            // Any executor deadline edit counts as a stage deadline change and marks the stage
            // data changed.
            OnStageDeadlineChanged();
        }

        /// <summary>
        /// Добавление нового исполнителя
        /// </summary>
        /// <param name="positionId">Id должности выбранной в AutoCompleteBox</param>
        public virtual void AddExecutorItem(int positionId)
        {
            // Count is read before the insert, so executorsEndIndex - 1 is the placeholder's slot
            // and the new item goes just ahead of it, starting with the stage deadline.
            var executorsEndIndex = DisplayExecutorItems.Count;
            var item = CreateExecutorItem(positionId);
            item.Deadline = StageDeadline;
            item.DateTimeViewModel.DeadlineChanged += OnExecutorDeadlineChanged;
            DisplayExecutorItems.Insert(executorsEndIndex - 1, item);
            _isExecutorsChanged = !_executorItems.SequenceEqualIgnoreOrder(_loadedExecutorItems);
            Invalidate();
            // Details are opened only after Invalidate has refreshed the list and deadlines.
            item.ShowDetails = true;
        }

        private void RemoveExecutor(int? positionId)
        {
            // Only the first executor with a matching position id is removed; with no match the
            // list and flags stay unchanged.
            var item = ExecutorItems.FirstOrDefault(x => x.ExecutorPositionId == positionId);
            if (item == null)
                return;
            DisplayExecutorItems.Remove(item);
            _isExecutorsChanged = !_executorItems.SequenceEqualIgnoreOrder(_loadedExecutorItems);
            Invalidate();
        }
    }
}
#pragma warning restore 612, 618
