/*
 * Shows every user state of the metadata as a node, checked where the listener's current states
 * include it. The full checked set is reported to the listener whenever any check changes. Create,
 * edit, delete and restore each fetch fresh metadata, apply their change and write it back
 * synchronously through Write, and nodes change only when that write succeeds. Deletion is soft:
 * the state stays in the metadata with IsDeleted set, and Restore clears the flag. Which commands
 * are available follows the multi-selection passed in through SelectedStates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.MyAdmin.Properties;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.UserStates
{
    /// <summary>
    /// The user states of the database's metadata, those of the listener's machine checked; a state
    /// checked or unchecked goes to the listener at once. States are created, edited, deleted (marked
    /// deleted) and restored in the metadata, written back through the admin API.
    /// </summary>
    internal class UserStatesViewModel : PropertyChangedBase
    {
        private readonly IDatabaseContext _database;
        private readonly IDialogService _dialogService;
        private readonly IUserStateChangesListener _listener;
        private List<UserStateNodeViewModel> _selectedStates = new List<UserStateNodeViewModel>();

        public UserStatesViewModel(IDatabaseContext database, IDialogService dialogService, IUserStateChangesListener listener)
        {
            _database = database;
            _dialogService = dialogService;
            _listener = listener;

            // A set of ids turns each membership test below into a hash lookup.
            var selected = new HashSet<Guid>(listener.GetSelectedStates().Select(x => x.Id));
            foreach (var state in database.GetMetadata().UserStates)
                AddNode(state, selected.Contains(state.Id));

            CreateCommand = new DelegateCommand(Create) { Caption = Resources.CommandAddUserStateHint, Icon = Icons.Instance.AddIcon };
            // Editing needs exactly one selected state, and it must not be deleted.
            EditCommand = new DelegateCommand(Edit, () => _selectedStates.Count == 1 && !_selectedStates[0].UserState.IsDeleted);
            // Deleting needs a non-empty selection where no state is deleted or a system state.
            // Restoring needs every selected state to be deleted, so a mixed selection enables
            // neither.
            DeleteCommand = new DelegateCommand(Delete, () => _selectedStates.Any() && _selectedStates.All(x => !x.UserState.IsDeleted && !x.UserState.IsSystemState))
            {
                Caption = VisualElements.Properties.Resources.RemoveString,
                Icon = Icons.Instance.RemoveIcon
            };
            RestoreCommand = new DelegateCommand(Restore, () => _selectedStates.Any() && _selectedStates.All(x => x.UserState.IsDeleted))
            {
                Caption = VisualElements.Properties.Resources.RestoreString
            };
            ToolbarItems = new ObservableCollection<object>
            {
                new ToolbarButtonItem("miCreateState").WithCommand(CreateCommand),
                new ToolbarButtonItem("miEditState").WithCommand(EditCommand),
                new ToolbarButtonItem("miDeleteState").WithCommand(DeleteCommand),
                new ToolbarButtonItem("miRestoreState").WithCommand(RestoreCommand)
            };
        }

        public ObservableCollection<object> ToolbarItems { get; }

        public ObservableCollection<UserStateNodeViewModel> UserStates { get; } = new ObservableCollection<UserStateNodeViewModel>();

        public DelegateCommand CreateCommand { get; }

        public DelegateCommand EditCommand { get; }

        public DelegateCommand DeleteCommand { get; }

        public DelegateCommand RestoreCommand { get; }

        public IList SelectedStates
        {
            get => _selectedStates;
            set
            {
                // Takes any list from the view, keeps only the nodes and copies them; null gives
                // an empty selection. The three commands are asked again because their conditions
                // read this list.
                _selectedStates = value?.OfType<UserStateNodeViewModel>().ToList() ?? new List<UserStateNodeViewModel>();
                NotifyOfPropertyChange(nameof(SelectedStates));
                EditCommand.RaiseCanExecuteChanged();
                DeleteCommand.RaiseCanExecuteChanged();
                RestoreCommand.RaiseCanExecuteChanged();
            }
        }

        private UserStateNodeViewModel AddNode(MUserState state, bool isChecked)
        {
            // IsChecked is set before the handler is attached, so building the list does not call
            // the listener.
            var node = new UserStateNodeViewModel(state) { IsChecked = isChecked };
            node.PropertyChanged += OnNodePropertyChanged;
            UserStates.Add(node);
            return node;
        }

        private void OnNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(UserStateNodeViewModel.IsChecked))
                _listener.UpdateStates(UserStates.Where(x => x.IsChecked).ToList());
        }

        private void Create()
        {
            // The name is numbered from the count: with five states it is "state6". It is not
            // checked for clashes.
            var state = new MUserState { Id = Guid.NewGuid(), Name = "state" + (UserStates.Count + 1), Title = Resources.CommandAddUserStateHint };
            // The dialog edits the new state in place; anything but an explicit true cancels
            // without writing.
            if (!EditInDialog(state))
                return;
            if (Write(metadata => metadata.UserStates.Add(state)))
                AddNode(state, false);
        }

        private void Edit()
        {
            var node = _selectedStates[0];
            // Editing a clone leaves the node's state unchanged when the dialog is cancelled or
            // the write fails.
            var state = node.UserState.Clone();
            if (!EditInDialog(state))
                return;
            if (Write(metadata => Replace(metadata, state)))
                node.Reload(state);
        }

        private void Delete()
        {
            // Anything but an explicit true cancels the delete.
            if (_dialogService.AskDeleteConfirmation(string.Join(", ", _selectedStates.Select(x => x.DisplayName))) != true)
                return;
            SetDeleted(true);
        }

        private void Restore()
        {
            SetDeleted(false);
        }

        private void SetDeleted(bool isDeleted)
        {
            // Copied first, because assigning SelectedStates later replaces the list.
            var nodes = _selectedStates.ToList();
            // Each clone carries the new flag; the originals in the nodes are replaced only after
            // the write.
            var states = nodes.Select(x => { var s = x.UserState.Clone(); s.IsDeleted = isDeleted; return s; }).ToList();
            // All selected states go out in one metadata write, so the nodes either all change or
            // none do.
            if (!Write(metadata => states.ForEach(s => Replace(metadata, s))))
                return;
            for (var i = 0; i < nodes.Count; i++)
                nodes[i].Reload(states[i]);
            // Assigning the same nodes again makes the commands re-check, so after a delete
            // Restore becomes available and Delete does not.
            SelectedStates = nodes;
        }

        private bool EditInDialog(MUserState state)
        {
            var view = new UserStateEditView { DataContext = state };
            // Reads the dialog result as a nullable bool; only true counts as accepted.
            return _dialogService.ShowDialog(Resources.CommandAddUserStateHint, view, false, true) == true;
        }

        private static void Replace(DMetadata metadata, MUserState state)
        {
            // Replaces by id in the freshly fetched metadata.
            var index = metadata.UserStates.FindIndex(x => x.Id == state.Id);
            metadata.UserStates[index] = state;
        }

        private bool Write(Action<DMetadata> change)
        {
            try
            {
                // Fetched on every write, so the change is applied to the metadata as it is now,
                // not as it was loaded at construction.
                var metadata = _database.GetMetadata();
                change(metadata);
                _database.ServerAdminAsyncApi.UpdateMetadataAsync(_database.DatabaseName, metadata).GetAwaiter().GetResult();
                return true;
            }
            catch (Exception e)
            {
                // On failure the message is shown, and false tells the caller to leave its nodes
                // as they were.
                _dialogService.ShowError(e.Message);
                return false;
            }
        }
    }
}
