/*
 * Backs a dialog for picking a user state machine. The list view model raises
 * StateMachineSelected, and each selection builds a new SelectedUserStateListViewModel. That view
 * model gets the machine's states plus an edit handle from the modifier shared with the list.
 * Selection alone sets nothing the caller reads; only ApplyCommand copies the list's current
 * machine into SelectedStateMachine.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.UserStateMachines
{
    class AllStatesMachinesViewModel : PropertyChangedBase
    {
        private readonly IDatabaseContext _database;
        private readonly IDialogService _dialogService;
        private readonly INType _type;
        private readonly StateMachineListViewModel _stateMachineListViewModel;
        private readonly IStateMachineModifier _modifier;
        private readonly DelegateCommand _applyCommand;
        private SelectedUserStateListViewModel _userStatesViewModel;

        public AllStatesMachinesViewModel(IDatabaseContext database, IDialogService dialogService, string attrConfiguration, INType type)
        {
            _database = database;
            _dialogService = dialogService;
            _type = type;
            _modifier = new StateMachineModifier(_database);
            _stateMachineListViewModel = new StateMachineListViewModel(database.GetMetadata(), attrConfiguration, _modifier, dialogService);
            // This subscription wires list selection to rebuilding the states pane; without it
            // UserStatesViewModel stays null.
            _stateMachineListViewModel.StateMachineSelected += StateMachineSelected;
            _applyCommand = new DelegateCommand(Apply);
        }

        public ICommand ApplyCommand => _applyCommand;

        public INUserStateMachine SelectedStateMachine { get; private set; }

        public StateMachineListViewModel StateMachineListViewModel => _stateMachineListViewModel;

        public SelectedUserStateListViewModel UserStatesViewModel
        {
            get => _userStatesViewModel;
            set
            {
                _userStatesViewModel = value;
                NotifyOfPropertyChange(nameof(UserStatesViewModel));
            }
        }

        private void StateMachineSelected(object sender, StateMachineSelectedEventArgs e)
        {
            // A cleared selection drops the states pane rather than showing an empty list.
            if (e.StateMachine == null)
            {
                UserStatesViewModel = null;
                return;
            }
            var sel = e.StateMachine;
            var umachine = GetStates(sel);
            var modifer = _modifier.Edit(sel);
            UserStatesViewModel = new SelectedUserStateListViewModel(_database, _dialogService, umachine, modifer, _type);
        }

        private IEnumerable<MUserState> GetStates(MUserStateMachine stateMachine)
        {
            var list = new List<MUserState>();
            if (stateMachine == null)
            {
                return list;
            }
            // Metadata states are indexed by Id once per call, so each transition key is a
            // constant-time lookup; ToDictionary throws if two states share an Id.
            var states = _database.GetMetadata().UserStates.ToDictionary(k => k.Id, v => v);
            foreach (var state in stateMachine.StateTransitions.Keys)
            {
                // A transition key with no matching metadata state makes this indexer throw
                // KeyNotFoundException.
                var userState = states[state];
                list.Add(userState);
            }
            return list;
        }

        private void Apply()
        {
            var node = StateMachineListViewModel.SelectedMachine;
            // With nothing selected, node is null and SelectedStateMachine is reset to null.
            SelectedStateMachine = node?.Source;
        }
    }
}
