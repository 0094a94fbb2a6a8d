/*
 * Backs the editable list of user states chosen for a type's state machine, and keeps the state
 * machine builder in step when states are added, removed or reordered. The constructor copies the
 * given states into UserStates, putting the system none state first if it is missing, then builds
 * the commands and the toolbar that binds them. Adding, removing and reordering change UserStates
 * and then push the same change to the builder, ending with Apply. The current selection decides
 * which commands are enabled and whether a transitions editor is shown for one state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.MyAdmin.Properties;
using Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.UserStates;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.UserStateMachines
{
    /// <summary>
    /// Implements IUserStateChangesListener so that it can pass itself to the add-state dialog.
    /// </summary>
    class SelectedUserStateListViewModel : PropertyChangedBase, IUserStateChangesListener
    {
        private readonly IDatabaseContext _database;
        private readonly IDialogService _dialogService;
        private readonly IStateMachineBuilder _machineBuilder;
        private readonly INType _type;
        private DelegateCommand _addStateCommand;
        private DelegateCommand _removeStatesCommand;
        private DelegateCommand _changeSortUpCommand;
        private DelegateCommand _changeSortDownCommand;
        /// <summary>
        /// Never null: the SelectedStates setter swaps a null value for an empty list, so the Can
        /// methods can call Count and Any directly.
        /// </summary>
        private List<UserStateNodeViewModel> _selectedStates = new List<UserStateNodeViewModel>();
        private StateTransitionsViewModel _stateTransitionsViewModel;

        public  ObservableCollection<UserStateNodeViewModel> UserStates { get; } = new ObservableCollection<UserStateNodeViewModel>();

        public SelectedUserStateListViewModel(IDatabaseContext database, IDialogService dialogService, IEnumerable<MUserState> states,
            IStateMachineBuilder machineBuilder, INType type)
        {
            _database = database;
            _dialogService = dialogService;
            _machineBuilder = machineBuilder;
            _type = type;
            var stateList = states.ToList();
            // Runs before LoadUserStates so that a none state taken from metadata sits at index 0,
            // above the given states.
            AddEmptyState(database.GetMetadata(), stateList);
            LoadUserStates(stateList);
            // Commands must exist before InitToolbar, because the toolbar items read the command
            // properties, which return these fields.
            InitCommands();
            InitToolbar();
        }

        public ObservableCollection<object> ToolbarItems { get; private set; }

        public ICommand AddStateCommand
        {
            get
            {
                return _addStateCommand;
            }
        }

        public ICommand RemoveStatesCommand
        {
            get
            {
                return _removeStatesCommand;
            }
        }
       
        public ICommand ChangeSortUpCommand
        {
            get
            {
                return _changeSortUpCommand;
            }
        }

        public ICommand ChangeSortDownCommand
        {
            get
            {
                return _changeSortDownCommand;
            }
        }

        public IList SelectedStates
        {
            get => _selectedStates;
            set
            {
                // Keeps only UserStateNodeViewModel items from the view's selection, so other item
                // types are dropped; a null value becomes an empty list below.
                var states = value?.OfType<UserStateNodeViewModel>().ToList();
                _selectedStates = states ?? new List<UserStateNodeViewModel>();
                NotifyOfPropertyChange(nameof(SelectedStates));
                // A new selection changes what remove and move may do, and the transitions editor
                // is rebuilt for it.
                Invalidate();
                SetTransitionsView();
            }
        }

        public StateTransitionsViewModel TransitionsViewModel
        {
            get => _stateTransitionsViewModel;
            set
            {
                _stateTransitionsViewModel = value;
                NotifyOfPropertyChange(nameof(TransitionsViewModel));
            }
        }

        /// <summary>
        /// Brings UserStates to match the given list: the list's Except calls use the view models'
        /// own equality to find states to add and to remove.
        /// </summary>
        public void UpdateStates(IEnumerable<UserStateNodeViewModel> states)
        {
            var stateList = states.ToList();

            var newInListStates = stateList.Except(UserStates).ToList();

            foreach (var state in newInListStates)
                UserStates.Add(state);

            var removedInListStates = UserStates.Except(stateList).ToList();
            foreach (var state in removedInListStates)
                UserStates.Remove(state);

            // Refreshes each listed entry with the incoming state's data, matched by Id, so edits
            // to states that were already listed also show.
            foreach (var state in stateList)
                UserStates.First(s => s.Id == state.Id).Reload(state.UserState);

            TransitionsViewModel?.UpdateAvailableStates(UserStates.Select(s => s.UserState));

            var removedStates = removedInListStates.Select(s => s.UserState).ToList();
            var addedStates = newInListStates.Select(s => s.UserState).ToList();
            // The builder is changed only when membership changed; reloading existing states alone
            // does not call Apply.
            if (removedStates.Any() || addedStates.Any())
            {
                _machineBuilder.RemoveStates(removedStates)
                    .AddStates(addedStates)
                    .Apply();
            }
        }

        /// <summary>
        /// Returns every state in the list in list order, whatever the current selection.
        /// </summary>
        public IEnumerable<UserStateNodeViewModel> GetSelectedStates()
        {
            return UserStates;
        }

        private void InitToolbar()
        {
            ToolbarItems = new ObservableCollection<object>
            {
                new ToolbarButtonItem("miAddState").WithCommand(AddStateCommand),
                new ToolbarSeparator(),
                new ToolbarButtonItem("miShiftUpState").WithCommand(ChangeSortUpCommand),
                new ToolbarButtonItem("miShiftDownState").WithCommand(ChangeSortDownCommand),
                new ToolbarButtonItem("miRemoveState").WithCommand(RemoveStatesCommand).WithShowCaption(false)
            };
            NotifyOfPropertyChange(nameof(ToolbarItems));
        }

        private void InitCommands()
        {
            _addStateCommand = new DelegateCommand(AddState)
            {
                Caption = Resources.CommandAddUserStateHint,
                Hint = Resources.CommandAddUserStateHint,
                Icon = Icons.Instance.CheckAllIcon,
            };
            _removeStatesCommand = new DelegateCommand(RemoveStates, CanRemove)
            {
                Caption = VisualElements.Properties.Resources.RemoveString,
                Hint = VisualElements.Properties.Resources.RemoveHintString,
                Icon = Icons.Instance.RemoveIcon,
                InputGestureText = "Del",
            };
            _changeSortUpCommand = new DelegateCommand(() => MoveState(-1), () => CanMoveState(-1))
            {
                Icon = Icons.Instance.UpArrowIcon,
                Hint = VisualElements.Properties.Resources.CommandIncreaseSortPriorityCaption
            };

            _changeSortDownCommand = new DelegateCommand(() => MoveState(1), () => CanMoveState(1))
            {
                Icon = Icons.Instance.DownArrowIcon,
                Hint = VisualElements.Properties.Resources.CommandDecreaseSortPriorityCaption
            };
        }

        /// <summary>
        /// Removal needs at least one selected state, and none of them may have an empty Id or be
        /// the system none state.
        /// </summary>
        private bool CanRemove()
        {
            return _selectedStates.Any() && _selectedStates.All(s => s.Id != Guid.Empty)
                   && _selectedStates.All(x => x.Id != SystemStates.NONE_STATE_ID);

        }

        private void RemoveStates()
        {
            if (!UserStates.Any())
                return;
            // The builder drops the selected states first, then each is taken out of UserStates.
            _machineBuilder.RemoveStates(_selectedStates.Select(s => s.UserState)).Apply();
            foreach (var state in _selectedStates)
                UserStates.Remove(state);
        }
                
        private void AddState()
        {
            // Passes this as the listener the dialog reports state changes to.
            var vm = new UserStatesViewModel(_database, _dialogService, this);
            _dialogService.ShowDialog(vm);
        }

        /// <summary>
        /// Moves the first selected state by shift places, then replays the same index pair on the
        /// builder so its order matches the list.
        /// </summary>
        private void MoveState(int shift)
        {
            var state = _selectedStates.FirstOrDefault();
            var index = UserStates.IndexOf(state);
            var newIndex = index + shift;
            UserStates.Move(index, newIndex);
            // The selection has not changed, but its new position changes which directions are
            // still allowed, so both move commands are re-evaluated.
            _changeSortDownCommand.RaiseCanExecuteChanged();
            _changeSortUpCommand.RaiseCanExecuteChanged();

            _machineBuilder.MoveState(index, newIndex).Apply();
        }

        /// <summary>
        /// Allowed only for exactly one selected state whose shifted index stays in range; for
        /// example, with three states and index 0 selected, up gives -1 and is refused, while down
        /// gives 1 and is allowed.
        /// </summary>
        private bool CanMoveState(short shift)
        {
            if (_selectedStates.Count != 1)
                return false;

            var state = _selectedStates.First();
            if (state == null)
                return false;

            var index = UserStates.IndexOf(state) + shift;
            return index >= 0 && index < UserStates.Count;
        }

        private void Invalidate()
        {
            _removeStatesCommand?.RaiseCanExecuteChanged();
            _changeSortDownCommand?.RaiseCanExecuteChanged();
            _changeSortUpCommand?.RaiseCanExecuteChanged();
        }

        private void SetTransitionsView()
        {
            var availableStates = UserStates.Select(s => s.UserState);
            // A transitions editor exists only while exactly one state is selected; it gets every
            // listed state as a possible target, and is null otherwise.
            TransitionsViewModel = _selectedStates.Count == 1
                ? new StateTransitionsViewModel(_database, _dialogService, _selectedStates.First().UserState, availableStates, _type, _machineBuilder)
                : null;
        }

        private void LoadUserStates(IEnumerable<MUserState> stateList)
        {
            foreach (var userState in stateList.Select(s => new UserStateNodeViewModel(s)))
            {
                UserStates.Add(userState);
            }
        }

        /// <summary>
        /// When the given states lack the system none state, it is looked up in metadata, listed
        /// and registered with the builder; if metadata lacks it too, nothing is added.
        /// </summary>
        private void AddEmptyState(DMetadata metadata, IEnumerable<MUserState> userStates)
        {
            var state = userStates.FirstOrDefault(s => s.Id == SystemStates.NONE_STATE_ID);
            if (state != null)
                return;

            state = metadata.UserStates.FirstOrDefault(s => s.Id == SystemStates.NONE_STATE_ID);
            if (state != null)
            {
                UserStates.Add(new UserStateNodeViewModel(state));
                _machineBuilder.AddStates(new[] { state }).Apply();
            }
        }

    }
}
