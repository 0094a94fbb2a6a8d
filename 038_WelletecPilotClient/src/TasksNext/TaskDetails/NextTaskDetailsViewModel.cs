/*
 * Shows one task in a TaskDetailsObjectCardViewModel and switches it between a read-only card and
 * an editable one. Every switch (construction, GoToEditMode, CancelEdit and a successful
 * SaveChanges) rebuilds the card through CreateCard. CreateCard's read-only flag is the inverse of
 * _isEditMode, so the mode must be set before CreateCard is called. The three commands read the
 * mode and the card's IsValidInput, and they are re-queried when either changes. The IsEditMode
 * setter raises all three, and the card's IsValidInputChanged event raises Save. After a save, the
 * owning task list, if one was given, reselects the task by its id.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.TasksNext.TaskObjectCard;
using Welletec.Pilot.Client.TasksNext.TasksListBase;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.TasksNext.TaskDetails
{
    /// <summary>
    /// The card of one task beside a task list (and in the task edit dialog): read-only until
    /// GoToEditMode, then saved with SaveChanges (only the attributes whose values changed) or
    /// given up with CancelEdit. A read-only details view never goes to edit mode.
    /// </summary>
    class NextTaskDetailsViewModel : PropertyChangedBase, IDisposable
    {
        protected readonly IViewModelContext _viewModelContext;
        protected readonly IObject _selectedTaskObject;
        private readonly bool _isReadonly;
        /// <summary>
        /// May be null; SaveChanges reaches it only through a null-conditional call, to reselect
        /// the saved task.
        /// </summary>
        private readonly INextTasksList _tasksList;
        private readonly TaskDetailsObjectCardViewModel _cardViewModel;
        private readonly DelegateCommand _editCommand;
        private readonly DelegateCommand _saveCommand;
        private readonly DelegateCommand _cancelCommand;
        /// <summary>
        /// The only mode state; all three command predicates and CreateCard read it.
        /// </summary>
        private bool _isEditMode;

        public NextTaskDetailsViewModel(IViewModelContext viewModelContext, IObject selectedTaskObject, bool isReadonly, INextTasksList tasksList)
        {
            _viewModelContext = viewModelContext ?? throw new ArgumentNullException(nameof(viewModelContext));
            _selectedTaskObject = selectedTaskObject ?? throw new ArgumentNullException(nameof(selectedTaskObject));
            _isReadonly = isReadonly;
            _tasksList = tasksList;

            // The objects for the attachment auto-fill worker are loaded asynchronously at
            // OperationPriority.Low, dispatched through the dialog service's UI thread dispatcher.
            var repository = viewModelContext.Context.GetRepository();
            var objectsLoader = new AsyncObjectLoader(
                new ObjectsLoader(repository, viewModelContext.ConnectionListener, viewModelContext.DialogService.UiThreadDispatcher, OperationPriority.Low));
            _cardViewModel = new TaskDetailsObjectCardViewModel(viewModelContext.ObjectCardContext,
                new AttachmentToTaskAutoFillWorker(repository, objectsLoader), Array.Empty<Guid>());
            // Subscribed here and removed in Dispose; without it, Save's enabled state would not
            // follow validation while the mode stays the same.
            _cardViewModel.IsValidInputChanged += OnIsValidInputChanged;

            _editCommand = new DelegateCommand(GoToEditMode, () => CanEdit && !_isEditMode);
            // The lambda discards SaveChanges' bool result, because a command's action returns
            // nothing.
            _saveCommand = new DelegateCommand(() => SaveChanges(), () => _isEditMode && _cardViewModel.IsValidInput);
            _cancelCommand = new DelegateCommand(CancelEdit, () => _isEditMode);

            // The first build is read-only, because _isEditMode starts false.
            CreateCard();
        }

        public IObject SelectedTaskObject => _selectedTaskObject;

        public TaskDetailsObjectCardViewModel CardViewModel => _cardViewModel;

        public bool IsEditMode
        {
            get => _isEditMode;
            // Private, so the mode changes only through GoToEditMode, CancelEdit and SaveChanges,
            // and each of them rebuilds the card right after.
            private set
            {
                _isEditMode = value;
                NotifyOfPropertyChange(nameof(IsEditMode));
                // All three predicates read _isEditMode, so each must be re-queried or the bound
                // buttons would keep their old enabled state.
                _editCommand.RaiseCanExecuteChanged();
                _saveCommand.RaiseCanExecuteChanged();
                _cancelCommand.RaiseCanExecuteChanged();
            }
        }

        public bool CanEdit => !_isReadonly;

        public ICommand EditCommand => _editCommand;
        public ICommand SaveCommand => _saveCommand;
        public ICommand CancelCommand => _cancelCommand;

        /// <summary>
        /// The card is built again editable; nothing happens for a read-only details view.
        /// </summary>
        public void GoToEditMode()
        {
            // A second call, or a call on a read-only view, returns here instead of rebuilding the
            // card again.
            if (!CanEdit || _isEditMode)
                return;

            // The mode is set first because CreateCard reads _isEditMode to choose isReadOnly.
            IsEditMode = true;
            CreateCard();
        }

        public void CancelEdit()
        {
            if (!_isEditMode)
                return;

            // The card is rebuilt read-only from the stored task object; nothing the card held is
            // written anywhere.
            IsEditMode = false;
            CreateCard();
        }

        /// <summary>
        /// Writes the attributes the card changed to the task; false (and still in edit mode)
        /// while the card's input is not valid.
        /// </summary>
        public virtual bool SaveChanges()
        {
            if (!_isEditMode || !_cardViewModel.IsValidInput)
                return false;

            // An attribute counts as changed when the task lacks it or when object.Equals finds
            // the stored value differs from the card's DValue. Example: stored {Title: "A"} and
            // card {Title: "A", Deadline: null} give [Deadline], because the task has no Deadline,
            // and the loop then removes it rather than sets it.
            var changed = _cardViewModel.Values
                .Where(x => !_selectedTaskObject.Attributes.TryGetValue(x.Key, out var old) || !Equals(old, x.Value.DValue))
                .ToList();
            if (changed.Any())
            {
                // One modifier collects every edit of this task and Apply commits them together;
                // with no changes, no modifier is made at all.
                var modifier = _viewModelContext.Context.GetRepository().NewNextTaskModifier();
                var builder = modifier.EditTask(_selectedTaskObject.Id);
                foreach (var attribute in changed)
                {
                    // A null value removes the attribute instead of storing null.
                    if (attribute.Value.DValue == null)
                        builder.RemoveAttribute(attribute.Key);
                    else
                        builder.SetAttribute(attribute.Key, attribute.Value.DValue);
                }
                modifier.Apply();
            }

            // The view returns to read-only even when nothing changed, and the card is rebuilt
            // from _selectedTaskObject.
            IsEditMode = false;
            CreateCard();
            // SelectNode selects the task again and refreshes the list's selection-dependent
            // parts; it returns false and changes nothing if the list no longer shows the task.
            _tasksList?.SelectNode(_selectedTaskObject.Id);
            return true;
        }

        public void Dispose()
        {
            _cardViewModel.IsValidInputChanged -= OnIsValidInputChanged;
            _cardViewModel.Clear();
        }

        private void CreateCard()
        {
            // The card gets the task's own type, the task and its parent; relative deadlines are
            // never offered here.
            _cardViewModel.CreateCard(_selectedTaskObject.Type, _selectedTaskObject, _selectedTaskObject.Parent,
                allowRelativeDeadline: false, isReadOnly: !_isEditMode);
        }

        private void OnIsValidInputChanged(object sender, EventArgs e)
        {
            _saveCommand.RaiseCanExecuteChanged();
        }
    }
}
