/*
 * Lists every state machine of the metadata as nodes, keeps a single selection and exposes create
 * and delete commands for a toolbar. Each selection change is reported through
 * StateMachineSelected with the selected machine, or with null. Creating and renaming go through
 * builders from the modifier, and the list changes only after Apply succeeds; deleting goes
 * straight to the modifier. Each node gets this view model as its list manager and calls
 * UpdateName back when its name is edited.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Xml.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.MyAdmin.Properties;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.UserStateMachines
{
    /// <summary>
    /// The state machines of the database's metadata, the one the attribute's configuration names
    /// selected first; a machine is created, renamed in place and deleted through the modifier.
    /// </summary>
    internal class StateMachineListViewModel : PropertyChangedBase, IStatesMachineListManager
    {
        private readonly IStateMachineModifier _modifier;
        private readonly IDialogService _dialogService;
        private readonly DelegateCommand _createCommand;
        private readonly DelegateCommand _deleteCommand;
        private StateMachineNodeViewModel _selectedMachine;

        public StateMachineListViewModel(DMetadata metadata, string attrConfiguration, IStateMachineModifier modifier, IDialogService dialogService)
        {
            _modifier = modifier;
            _dialogService = dialogService;
            // Nodes are built in metadata order, with this view model as their manager.
            foreach (var stateMachine in metadata.StateMachines)
                StateMachines.Add(new StateMachineNodeViewModel(stateMachine, this));

            _createCommand = new DelegateCommand(Create)
            {
                Caption = Resources.GroupsStatesManagement,
                Icon = Icons.Instance.AddIcon
            };
            // Deleting needs a selection; the SelectedMachine setter asks this again on every
            // change.
            _deleteCommand = new DelegateCommand(Delete, () => SelectedMachine != null)
            {
                Caption = VisualElements.Properties.Resources.RemoveString,
                Icon = Icons.Instance.RemoveIcon
            };
            ToolbarItems = new ObservableCollection<object>
            {
                new ToolbarButtonItem("miCreateStateMachine").WithCommand(_createCommand),
                new ToolbarButtonItem("miDeleteStateMachine").WithCommand(_deleteCommand)
            };

            // An empty configuration maps to Guid.Empty, which selects nothing unless some machine
            // has that id. A non-empty configuration must be parseable XML, or XElement.Parse
            // throws out of the constructor.
            var id = string.IsNullOrEmpty(attrConfiguration) ? Guid.Empty : UserStateConfiguration.GetStateMachineId(XElement.Parse(attrConfiguration));
            // Set on the field rather than the property, so the initial selection raises neither
            // PropertyChanged nor StateMachineSelected.
            _selectedMachine = StateMachines.FirstOrDefault(x => x.Source.Id == id);
        }

        public event EventHandler<StateMachineSelectedEventArgs> StateMachineSelected;

        public ObservableCollection<StateMachineNodeViewModel> StateMachines { get; } = new ObservableCollection<StateMachineNodeViewModel>();

        public ObservableCollection<object> ToolbarItems { get; }

        public ICommand CreateCommand => _createCommand;

        public ICommand DeleteCommand => _deleteCommand;

        public StateMachineNodeViewModel SelectedMachine
        {
            get => _selectedMachine;
            set
            {
                // The delete command is asked again and listeners are told only after the field
                // holds the new value; a cleared selection sends a null source.
                _selectedMachine = value;
                NotifyOfPropertyChange(nameof(SelectedMachine));
                _deleteCommand.RaiseCanExecuteChanged();
                StateMachineSelected?.Invoke(this, new StateMachineSelectedEventArgs(_selectedMachine?.Source));
            }
        }

        public void UpdateName(StateMachineNodeViewModel stateMachine)
        {
            try
            {
                // The builder queues the rename and Apply writes it into the metadata; Refresh
                // then lets the node show the new title. On failure the node is not refreshed, and
                // the message is shown in the rename error format.
                _modifier.Edit(stateMachine.Source).Rename(stateMachine.EditName).Apply();
                stateMachine.Refresh();
            }
            catch (Exception e)
            {
                _dialogService.ShowError(string.Format(Resources.RenameErrorStringFormat, e.Message));
            }
        }

        private void Create()
        {
            // The default title is numbered from the current count: with three machines it is
            // formatted with 4. It is not checked against existing titles.
            var title = string.Format(Resources.StateMachineFormatString, StateMachines.Count + 1);
            try
            {
                // The new machine joins the list only when Apply succeeds; otherwise the error is
                // shown and nothing is added.
                _modifier.Create(out var stateMachine).Rename(title).Apply();
                var node = new StateMachineNodeViewModel(stateMachine, this);
                StateMachines.Add(node);
                // Selecting the new node raises StateMachineSelected for it.
                SelectedMachine = node;
            }
            catch (Exception e)
            {
                _dialogService.ShowError(e.Message);
            }
        }

        private void Delete()
        {
            var node = SelectedMachine;
            // Anything but an explicit true, including null, cancels the delete.
            if (_dialogService.AskDeleteConfirmation(node.Title) != true)
                return;
            _modifier.Delete(node.Source);
            StateMachines.Remove(node);
            // Clearing the selection raises StateMachineSelected with null and disables the delete
            // command.
            SelectedMachine = null;
        }
    }
}
