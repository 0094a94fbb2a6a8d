/*
 * Edits the outgoing transitions of one state in a local collection of clones. After each add or
 * remove it saves the whole list through the machine builder, so the builder's Apply writes the
 * metadata every time. It also serves as the user state provider for the transition views,
 * answering lookups from the current list of available states. When the machine's states change,
 * UpdateAvailableStates narrows both the offered targets and the local transitions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.UserStateMachines.StateTransitionView;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.UserStateMachines
{
    /// <summary>
    /// The transitions out of one state of the machine: to which of the machine's other states, under
    /// which name; each change is written through the machine's builder at once.
    /// </summary>
    internal class StateTransitionsViewModel : PropertyChangedBase, IUserStatesProvider
    {
        private readonly IDatabaseContext _database;
        private readonly IDialogService _dialogService;
        private readonly MUserState _state;
        private readonly INType _type;
        private readonly IStateMachineBuilder _machineBuilder;
        private readonly DelegateCommand _addTransitionCommand;
        private readonly DelegateCommand<MTransition> _removeTransitionCommand;
        private List<MUserState> _availableStates;
        private MUserState _selectedTargetState;

        public StateTransitionsViewModel(IDatabaseContext database, IDialogService dialogService, MUserState state,
            IEnumerable<MUserState> availableStates, INType type, IStateMachineBuilder machineBuilder)
        {
            _database = database;
            _dialogService = dialogService;
            _state = state;
            _type = type;
            _machineBuilder = machineBuilder;
            // Copied to a list so later changes to the caller's sequence do not show up here.
            _availableStates = availableStates.ToList();
            foreach (var transition in machineBuilder.GetStateTransitions(state.Id))
                Transitions.Add(transition.Clone());
            // Adding needs a chosen target; removing needs a transition as its argument.
            _addTransitionCommand = new DelegateCommand(AddTransition, () => SelectedTargetState != null);
            _removeTransitionCommand = new DelegateCommand<MTransition>(RemoveTransition, x => x != null);
        }

        public MUserState State => _state;

        public ObservableCollection<MTransition> Transitions { get; } = new ObservableCollection<MTransition>();

        /// <summary>
        /// The state itself is never offered, so no transition into itself can be added from here.
        /// </summary>
        public IEnumerable<MUserState> TargetStates => _availableStates.Where(x => x.Id != _state.Id);

        public MUserState SelectedTargetState
        {
            get => _selectedTargetState;
            set
            {
                _selectedTargetState = value;
                NotifyOfPropertyChange(nameof(SelectedTargetState));
                // Asks the add command again, since it needs a target.
                _addTransitionCommand.RaiseCanExecuteChanged();
            }
        }

        public ICommand AddTransitionCommand => _addTransitionCommand;

        public ICommand RemoveTransitionCommand => _removeTransitionCommand;

        public void UpdateAvailableStates(IEnumerable<MUserState> states)
        {
            _availableStates = states.ToList();
            NotifyOfPropertyChange(nameof(TargetStates));
            // A transition into a state no longer in the machine goes with it.
            var ids = new HashSet<Guid>(_availableStates.Select(x => x.Id));
            // These removals are local and reach the metadata with the next SaveTransitions.
            // ToList copies the matches first because the collection cannot change while Where is
            // enumerating it.
            foreach (var transition in Transitions.Where(x => !ids.Contains(x.StateTo)).ToList())
                Transitions.Remove(transition);
        }

        public INUserState GetState(Guid id)
        {
            // Searches all available states, this one included, and gives null for an unknown id.
            return _availableStates.FirstOrDefault(x => x.Id == id);
        }

        public IEnumerable<INUserState> GetAvailableStates()
        {
            return TargetStates;
        }

        public void SaveTransitions()
        {
            try
            {
                // Sends clones, so the builder's machine and this list never share transition
                // objects. On failure the local list still holds the change while the metadata
                // does not.
                _machineBuilder.SetTransitions(_state.Id, Transitions.Select(x => x.Clone()).ToArray()).Apply();
            }
            catch (Exception e)
            {
                _dialogService.ShowError(e.Message);
            }
        }

        private void AddTransition()
        {
            var target = SelectedTargetState;
            // One transition per target: a second add for the same state is ignored and nothing is
            // saved.
            if (Transitions.Any(x => x.StateTo == target.Id))
                return;
            // The display name starts as the target's title.
            Transitions.Add(new MTransition { StateTo = target.Id, DisplayName = target.Title });
            SaveTransitions();
        }

        private void RemoveTransition(MTransition transition)
        {
            // The list without the removed transition is saved at once.
            Transitions.Remove(transition);
            SaveTransitions();
        }
    }
}
