/*
 * Builds a tree of organisation-structure nodes from the repository, starting at the configured
 * root unit, and tracks which nodes are selected for adding. The constructor stores the display
 * flags, creates the commands and builds the tree, so the check methods can be called right after
 * construction; they act on the current RootNode. Nodes receive this instance as their selection
 * manager. OnSelectionChanged refreshes the Add command, whose CanAdd rule depends on
 * AllowMultiselect and on the count in SelectedOrgUnits, and Add calls CloseView with true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure.Pilot;
using Welletec.Pilot.Controls;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.SharingSettings
{
    public class OrgStructureViewModel : PropertyChangedBase, IOrgUnitNodeSelectionManager
    {
        private readonly IProjectionsRepository _repository;
        private OrgStructureNodeViewModel _rootNode;
        private readonly DelegateCommand _addCommand;
        private bool _allowMultiselect;
        private bool _allowChecking;
        private bool _showOnlyAssigned;
        private readonly bool _showGroups;
        private readonly bool _allowDepartmentChecking;
        private readonly bool _allowPositionsChecking;
        /// <summary>
        /// Defaults to 0 and picks the unit that BuildOrgStructure starts from.
        /// </summary>
        private int _rootOrgId;

        public OrgStructureViewModel(IProjectionsRepository repository, bool allowMultiselect, bool allowChecking, bool showOnlyAssigned, bool showGroups, bool allowDepartmentChecking, bool allowPositionsChecking, int rootOrgId = 0)
        {
            if (repository == null) throw new ArgumentNullException(nameof(repository));

            _repository = repository;
            _allowMultiselect = allowMultiselect;
            _allowChecking = allowChecking;
            _showOnlyAssigned = showOnlyAssigned;
            _showGroups = showGroups;
            _rootOrgId = rootOrgId;
            _allowDepartmentChecking = allowDepartmentChecking;
            _allowPositionsChecking = allowPositionsChecking;
            SelectedOrgUnits = new List<OrgStructureNodeViewModel>();
            _addCommand = new DelegateCommand(Add, CanAdd);
            // The lambdas read RootNode when they run, so after BuildOrgStructure replaces the
            // tree they act on the new root.
            CollapseAllCommand = new DelegateCommand(() => RootNode.CollapseAll());
            ExpandAllCommand = new DelegateCommand(() => RootNode.ExpandAll());
            BuildOrgStructure();
        }

        public OrgStructureNodeViewModel RootNode
        {
            get { return _rootNode; }
            set { _rootNode = value; NotifyOfPropertyChange(nameof(RootNode)); }
        }

        public bool AllowMultiselect
        {
            get { return _allowMultiselect; }
            set { _allowMultiselect = value; NotifyOfPropertyChange(nameof(AllowMultiselect)); }
        }

        public bool AllowChecking
        {
            get { return _allowChecking; }
            set { _allowChecking = value; NotifyOfPropertyChange(nameof(AllowChecking)); }
        }

        public ICommand CollapseAllCommand { get; }

        public ICommand ExpandAllCommand { get; }

        public IList<OrgStructureNodeViewModel> SelectedOrgUnits { get; set; }

        public ICommand AddCommand => _addCommand;

        public void BuildOrgStructure()
        {
            var rootUnit = _repository.GetOrganisationUnit(_rootOrgId);
            // Setting RootNode raises its change notification. The root node gets no parent and
            // this instance as its manager.
            RootNode = new OrgStructureNodeViewModel(rootUnit, null, this, _repository, null, _showOnlyAssigned, true);
            if (_showGroups)
            {
                // The groups subtree is added as an extra child of the same root and is built from
                // the same root unit.
                RootNode.AddChildNode(new OrgStructureGroupsRootNodeViewModel(rootUnit, RootNode, this, _repository, null, _allowDepartmentChecking, _showGroups));
            }
        }

        public void ForEachNode(OrgStructureNodeViewModel parent, Action<OrgStructureNodeViewModel> action)
        {
            if (parent == null) throw new ArgumentNullException(nameof(parent));

            // Children are visited before their parent, and each child is cast, so every child
            // must be an OrgStructureNodeViewModel. A null Children list skips straight to the
            // parent.
            if (parent.Children != null)
                foreach (var child in parent.Children)
                {
                    ForEachNode((OrgStructureNodeViewModel)child, action);
                }

            action(parent);
        }

        public void CheckDisableOrgUnit(IEnumerable<int> orgUnitsForCheck)
        {
            // The ids are materialised once, so the input is not re-enumerated for every node
            // visited.
            var orgUnits = orgUnitsForCheck.ToList();

            // Matching nodes are checked and their check box is locked, but they are not added to
            // SelectedOrgUnits.
            ForEachNode(RootNode, o =>
            {
                if (orgUnits.Contains(o.PositionId))
                {
                    o.IsChecked = true;
                    o.IsCheckBoxEnabled = false;
                }
            });
        }

        public void CheckOrgUnits(IEnumerable<int> orgUnitsForCheck)
        {
            var orgUnits = orgUnitsForCheck.ToList();

            ForEachNode(RootNode, o =>
            {
                if (orgUnits.Contains(o.PositionId))
                {
                    o.IsChecked = true;
                    // Unlike CheckDisableOrgUnit, each match is added to SelectedOrgUnits; calling
                    // this twice with the same ids adds those nodes twice.
                    SelectedOrgUnits.Add(o);
                }
            });
        }

        public void Add()
        {
            CloseView(true);
        }

        public bool CanAdd()
        {
            // SelectedOrgUnits has a public setter and can be null, in which case nothing can be
            // added.
            if (SelectedOrgUnits != null)
            {
                // Example: two selected nodes allow Add when AllowMultiselect is true, but not
                // when it is false, because then exactly one is required.
                return AllowMultiselect ? SelectedOrgUnits.Any() : SelectedOrgUnits.Count() == 1;
            }

            return false;
        }

        public void OnSelectionChanged()
        {
            _addCommand.RaiseCanExecuteChanged();
        }

        public void SelectNode(int nodeId)
        {
            throw new NotImplementedException(GetType().FullName);
        }

        public List<VisualElements.Controls.INodeViewModel> SelectedNodes => throw new NotImplementedException();

        /// <summary>
        /// A new config object is built on each read from the three readonly flags.
        /// </summary>
        public INodeSelectionConfig Config => new PositionSelectorConfig()
        {
            IsDepartmentCheckable = _allowDepartmentChecking,
            IsPositionCheckable = _allowPositionsChecking,
            ShowGroups = _showGroups
        };
    }
}
