/*
 * Keeps the list of automation scripts, filled once from the modifier at construction, and exposes
 * commands for create, rename, delete and activate/deactivate, plus a toolbar bound to those
 * commands. Each node view model calls back into this class through IAutomationScriptUpdater to
 * rename or pause its script, so a rename is checked against the whole list for duplicates before
 * the modifier is told. Changing the selection cancels the previous node's edit, re-evaluates the
 * commands and raises AutomationScriptSelected. The constructor builds the commands before the
 * toolbar, because the toolbar items read the command properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.MyAdmin.Properties;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Tools.Behaviors;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.MyAdmin.Automation
{
    public class AutomationListViewModel : PropertyChangedBase, IAutomationScriptUpdater
    {
        /// <summary>
        /// Used for error and confirmation dialogs and for the UI-thread dispatcher.
        /// </summary>
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Source of the initial scripts and target of every create, rename, pause and delete.
        /// </summary>
        private readonly IAutomationModifier _automationModifier;

        private DelegateCommand _createScriptCommand;
        private DelegateCommand _deleteScriptCommand;
        private DelegateCommand _editScriptNameCommand;
        private DelegateCommand _toggleActiveCommand;
        private AutomationScriptNodeViewModel _selectedAutomationScript;
        private bool _isListInEditMode;
        /// <summary>
        /// Name of the most recently created script, published through SelectedId.
        /// </summary>
        private string _newAutomationScriptId;

        /// <summary>
        /// Raised on every assignment to SelectedAutomationScript, with a null Script when the
        /// selection is cleared.
        /// </summary>
        public event EventHandler<AutomationScriptSelectedEventArgs> AutomationScriptSelected;

        public ObservableCollection<AutomationScriptNodeViewModel> AutomationScripts { get; } =
            new ObservableCollection<AutomationScriptNodeViewModel>();

        public AutomationListViewModel(IDialogService dialogService, IAutomationModifier automationModifier)
        {
            _dialogService = dialogService;
            _automationModifier = automationModifier;

            LoadData();
            // InitCommands must run before InitToolbar, or the toolbar buttons would receive null
            // commands.
            InitCommands();
            InitToolbar();
        }

        public ObservableCollection<object> ToolbarItems { get; private set; }

        public ICommand CreateAutomationScriptCommand => _createScriptCommand;

        public ICommand DeleteAutomationScriptCommand => _deleteScriptCommand;

        public ICommand EditAutomationScriptNameCommand => _editScriptNameCommand;

        public ICommand ToggleActiveCommand => _toggleActiveCommand;

        public AutomationScriptNodeViewModel SelectedAutomationScript
        {
            get => _selectedAutomationScript;
            set
            {
                // Marks the previously selected node's edit as canceled so an open rename doesn't
                // stay active on it. This also happens when the same node is assigned again.
                if (_selectedAutomationScript != null)
                {
                    _selectedAutomationScript.EditMode = EditMode.Canceled;
                }
                _selectedAutomationScript = value;
                NotifyOfPropertyChange(nameof(SelectedAutomationScript));
                // Refreshes CanExecute for rename, delete and toggle, and updates the toggle
                // caption and icon for the new selection.
                Invalidate();

                AutomationScriptSelected?.Invoke(this, new AutomationScriptSelectedEventArgs(_selectedAutomationScript?.Source));
            }
        }

        /// <summary>
        /// Requires a selection. The rename command guards this through
        /// CanEditAutomationScriptName.
        /// </summary>
        public void RequestSwitchToEditMode()
        {
            SelectedAutomationScript.EditMode = EditMode.InProgress;
        }

        public bool IsListInEditMode
        {
            get => _isListInEditMode;
            set
            {
                _isListInEditMode = value;
                NotifyOfPropertyChange(nameof(IsListInEditMode));
            }
        }

        /// <summary>
        /// Each read returns a new RequestBase wrapping the name stored by Select, which raises the
        /// change notification after a script is created.
        /// </summary>
        public RequestBase<string> SelectedId => new RequestBase<string>(_newAutomationScriptId);

        /// <summary>
        /// A true result lets the node adopt the new name. The equality check comes first, so an
        /// unchanged name isn't reported as a duplicate. The duplicate test is an exact,
        /// case-sensitive match against every node's name. For example, renaming "A" to "B" while
        /// "B" exists shows an error and returns false, so the node keeps "A".
        /// </summary>
        bool IAutomationScriptUpdater.UpdateName(string oldName, string newName)
        {
            if (string.Equals(oldName, newName))
            {
                return true;
            }

            var existing = AutomationScripts.FirstOrDefault(s => s.Name.Equals(newName));
            if (existing != null)
            {
                var error = string.Format(Resources.AutomationScriptNameAlreadyExistsWarning, newName);
                _dialogService.ShowError(string.Format(Resources.RenameErrorStringFormat, error));
                return false;
            }

            // An empty old or new name is accepted locally without calling the modifier. This
            // check follows the duplicate check, so an empty name can still be rejected as a
            // duplicate.
            if (string.IsNullOrEmpty(oldName)
                || string.IsNullOrEmpty(newName))
            {
                return true;
            }

            // Builds the rename on the script with the old name and commits it with Apply.
            _automationModifier.Modify(oldName).Rename(newName).Apply();
            return true;
        }

        /// <summary>
        /// Always returns true, so the node's IsActive always takes the new value after the call is
        /// forwarded.
        /// </summary>
        bool IAutomationScriptUpdater.SetPaused(string name, bool isPaused)
        {
            _automationModifier.Modify(name).SetPaused(isPaused).Apply();
            return true;
        }


        /// <summary>
        /// Adds, in order, create, a separator, rename and delete (both without captions), and
        /// toggle. The change notification lets an already bound view pick up the new collection.
        /// </summary>
        private void InitToolbar()
        {
            ToolbarItems = new ObservableCollection<object>
            {
                new ToolbarButtonItem("miCreateAutomationScript").WithCommand(CreateAutomationScriptCommand),
                new ToolbarSeparator(),
                new ToolbarButtonItem("miRenameAutomationScript").WithCommand(EditAutomationScriptNameCommand).WithShowCaption(false),
                new ToolbarButtonItem("miDeleteAutomationScript").WithCommand(DeleteAutomationScriptCommand).WithShowCaption(false),
                new ToolbarButtonItem("miSetActiveAutomationScript").WithCommand(ToggleActiveCommand)
            };
            NotifyOfPropertyChange(nameof(ToolbarItems));
        }

        /// <summary>
        /// Create has no can-execute check, so it is always enabled. Rename needs a selected,
        /// editable node. Delete and toggle need only a selection. The toggle's initial
        /// "inactivate" caption is replaced by UpdateToggleButtonState once a script is selected.
        /// </summary>
        private void InitCommands()
        {
            _createScriptCommand = new DelegateCommand(CreateAutomationScript)
            {
                Caption = Resources.CommandCreateAutomationScriptCaption,
                Hint = Resources.CommandCreateAutomationScriptCaptionHint,
                Icon = Theme.Icons.Instance.CreateIcon
            };

            _editScriptNameCommand = new DelegateCommand(RequestSwitchToEditMode, CanEditAutomationScriptName)
            {
                Caption = Welletec.Pilot.VisualElements.Properties.Resources.CommandRenameCaption,
                Hint = Welletec.Pilot.VisualElements.Properties.Resources.CommandRenameCaption,
                Icon = Theme.Icons.Instance.EditIcon,
                InputGestureText = "F2"
            };

            _deleteScriptCommand = new DelegateCommand(DeleteAutomationScript, HasSelectedScript)
            {
                Caption = Welletec.Pilot.VisualElements.Properties.Resources.DeleteString,
                Hint = Welletec.Pilot.VisualElements.Properties.Resources.DeleteString,
                Icon = Theme.Icons.Instance.DeleteIcon,
                InputGestureText = "Del"
            };

            _toggleActiveCommand = new DelegateCommand(ToggleScriptActive, HasSelectedScript)
            {
                Caption = Resources.InactivateAutomationScript,
                Hint = Resources.InactivateAutomationScript,
                Icon = Theme.Icons.Instance.DisactivateAutomationIcon
            };
        }

        private void Invalidate()
        {
            _editScriptNameCommand?.RaiseCanExecuteChanged();
            _deleteScriptCommand?.RaiseCanExecuteChanged();
            UpdateToggleButtonState();
        }

        /// <summary>
        /// Picks a free name, creates and applies the script, and builds the node from the
        /// scriptName the modifier returns rather than from the requested name. It then records
        /// that name for SelectedId. The rename request is queued at Background priority, so it
        /// runs after pending binding and layout work. It acts on SelectedAutomationScript, not
        /// directly on the new item, so it relies on the view having selected it by then.
        /// </summary>
        private void CreateAutomationScript()
        {
            // The current names are passed to ResolveName so that the extension can avoid them.
            var name = ResolveName(Resources.NewAutomationString);
            _automationModifier.Create(name, out var scriptName).Apply();
            var item = new AutomationScriptNodeViewModel(scriptName, this);
            AutomationScripts.Add(item);
            Select(item.Name);
            _dialogService.UiThreadDispatcher.BeginInvoke(() =>
            {
                RequestSwitchToEditMode();
            }, DispatcherPriority.Background);
        }

        private void DeleteAutomationScript()
        {
            // The name is read before the modifier call and the list removal. Only an explicit
            // false from the confirmation dialog aborts.
            var message = string.Format(Resources.DeleteAutomationConfirmationFormat, _selectedAutomationScript.Name);
            var result = _dialogService.AskDeleteConfirmation(message);
            if (result == false)
            {
                return;
            }

            _automationModifier.Delete(_selectedAutomationScript.Name);

            AutomationScripts.Remove(_selectedAutomationScript);
        }

        private void ToggleScriptActive()
        {
            // Setting IsActive on the node forwards the inverse to SetPaused. The caption is then
            // refreshed to show the opposite action.
            _selectedAutomationScript.IsActive = !_selectedAutomationScript.IsActive;
            UpdateToggleButtonState();
        }

        /// <summary>
        /// The caption, hint and icon name the action a click will take. An active script shows
        /// "inactivate", and a paused one shows "activate". With no selection, only CanExecute is
        /// re-queried.
        /// </summary>
        private void UpdateToggleButtonState()
        {
            if (_selectedAutomationScript != null)
            {
                _toggleActiveCommand.Caption = _selectedAutomationScript.IsActive ? Resources.InactivateAutomationScript : Resources.ActivateAutomationScript;
                _toggleActiveCommand.Hint = _selectedAutomationScript.IsActive ? Resources.InactivateAutomationScript : Resources.ActivateAutomationScript;
                _toggleActiveCommand.Icon = _selectedAutomationScript.IsActive ? Theme.Icons.Instance.DisactivateAutomationIcon : Theme.Icons.Instance.ActivateAutomationIcon;
            }
            _toggleActiveCommand?.RaiseCanExecuteChanged();
        }

        private bool HasSelectedScript()
        {
            return _selectedAutomationScript != null;
        }

        private bool CanEditAutomationScriptName()
        {
            return _selectedAutomationScript != null && _selectedAutomationScript.IsEditable;
        }

        private string ResolveName(string desiredName)
        {
            // The set is rebuilt from the current list on every call, so names added or removed
            // since the last call are taken into account.
            var existingNames = new HashSet<string>(AutomationScripts.Select(x => x.Name));
            return desiredName.ResolveName(existingNames);
        }

        private void Select(string automationScriptName)
        {
            _newAutomationScriptId = automationScriptName;
            this.NotifyOfPropertyChange(nameof(SelectedId));
        }

        /// <summary>
        /// Runs once from the constructor without clearing the list. Each script is wrapped with
        /// this instance as its updater.
        /// </summary>
        private void LoadData()
        {
            var automationList = _automationModifier.GetCurrentScripts();
            foreach (var automationScript in automationList)
            {
                AutomationScripts.Add(new AutomationScriptNodeViewModel(automationScript, this));
            }
        }
    }
}
