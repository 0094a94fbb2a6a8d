/*
 * Lets the user pick a user state machine for an attribute and stores the choice as XML. The
 * selectable list always starts with a placeholder entry whose id is the empty Guid, and the
 * options count as valid only when something other than that placeholder instance is selected.
 * Loading the configuration reads the state machine id from the XML and keeps any nested
 * Configuration element as raw text, which is appended again when the XML is rebuilt. A management
 * dialog can reload the list from metadata and replace the selection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Xml.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.MyAdmin.Properties;
using Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.UserStateMachines;
using Welletec.Pilot.Theme.Controls;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.AttributeOptions
{
    class UserStateAttributeOptions: AttributeOptionsViewModel
    {
        private INUserStateMachine _stateMachine;
        /// <summary>
        /// Stands for "no selection"; IsValid compares by reference, so only this exact instance
        /// counts as unselected.
        /// </summary>
        private readonly MUserStateMachine _emptyStateMachine;
        private string _rawConfiguration;
        
        public UserStateAttributeOptions(IDatabaseContext databaseContext, IDialogService dialogService, MType type)
            : base(databaseContext, dialogService, type, true, true)
        {
            ToolbarItems = new ObservableCollection<IToolbarButtonItem>();
            StateMachineList = new ObservableCollection<INUserStateMachine>();
            _emptyStateMachine = new MUserStateMachine
            {
                Id = Guid.Empty,
                Title = Welletec.Pilot.VisualElements.Properties.Resources.SelectionNone
            };
            ShowInListView = false;
            LoadStatesMachines();
            // New options start on the placeholder and are therefore invalid until a machine is
            // chosen.
            StateMachine = _emptyStateMachine;
            ShowStateMachinesCommand = new DelegateCommand(ShowStateMachines)
            {
                Caption = Resources.GroupsStatesManagement
            };
        }

        private void LoadStatesMachines()
        {
            StateMachineList.Add(_emptyStateMachine);
            foreach (var stateMachine in _databaseContext.GetMetadata().StateMachines)
            {
                StateMachineList.Add(stateMachine);
            }
        }

        public override bool IsValid => !ReferenceEquals(_stateMachine, _emptyStateMachine);
        public ObservableCollection<IToolbarButtonItem> ToolbarItems { get; }

        public INUserStateMachine StateMachine
        {
            get => _stateMachine;
            set
            {
                _stateMachine = value;
                NotifyOfPropertyChange("StateMachine");
                RaiseOptionsChanged();
            }
        }

        public ObservableCollection<INUserStateMachine> StateMachineList { get; }
        public ICommand ShowStateMachinesCommand { get; }
        public override string Configuration
        {
            get => BuildConfigurationFromStateMachine();
            set => InitStateMachineFromConfiguration(value);
        }
        private void InitStateMachineFromConfiguration(string configuration)
        {
            var xml = XElement.Parse(configuration);
            var stateMachineId = UserStateConfiguration.GetStateMachineId(xml);
            // If no listed machine has the stored id, FirstOrDefault leaves the selection null,
            // which is later written as an empty id.
            StateMachine = stateMachineId == Guid.Empty
                ? _emptyStateMachine
                : StateMachineList.FirstOrDefault(x => x.Id == stateMachineId);
            // nameof(Configuration) yields "Configuration", so the child element of that name is
            // kept as XML text; without one the raw text becomes null.
            _rawConfiguration = xml.Element(nameof(Configuration))?.ToString();
        }
        public string RawConfiguration
        {
            get => _rawConfiguration;
            set
            {
                _rawConfiguration = value;
                NotifyOfPropertyChange("RawConfiguration");
            }
        }
        private string BuildConfigurationFromStateMachine()
        {
            var xml = new XElement("UserStateRootNode");
            // A null selection writes an empty attribute; the placeholder writes the empty Guid's
            // text, "00000000-0000-0000-0000-000000000000".
            xml.Add(new XAttribute("StateMachineId", StateMachine == null ? string.Empty : StateMachine.Id.ToString()));
            if (!string.IsNullOrEmpty(_rawConfiguration))
            {
                // Parsed again so the stored text is nested as an element rather than added as
                // escaped text.
                var configuration = XElement.Parse(_rawConfiguration);
                xml.Add(configuration);
            }
            return xml.ToString();
        }
        private void ShowStateMachines()
        {
            // The dialog receives a snapshot of the current configuration string.
            var vm = new AllStatesMachinesViewModel(_databaseContext, _dialogService, Configuration, _type);
            var view = new AllStateMachinesView { DataContext = vm };
            var result = _dialogService.ShowDialog(Resources.StateGroupsString, view, true, false);
            // Only a true result reloads; false or null leaves the list and selection as they
            // were.
            if (result ?? false)
            {
                // Reloading re-adds the placeholder first, so it stays at the top; the dialog's
                // choice then becomes the selection, or the placeholder when it chose nothing.
                StateMachineList.Clear();
                LoadStatesMachines();
                StateMachine = vm.SelectedStateMachine;
                if (vm.SelectedStateMachine == null)
                {
                    StateMachine = _emptyStateMachine;
                }
            }
        }
    }
}
