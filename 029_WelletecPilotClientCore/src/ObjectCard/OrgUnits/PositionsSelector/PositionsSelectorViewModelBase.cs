/*
 * Shared core of the position pickers. It builds an org-structure tree from the repository and
 * tracks which position ids are checked. Subclasses decide how the selected-position list is
 * stored through three abstract members. When a node's check state changes,
 * OnPositionIsCheckedChanged updates the checked-id set and the subclass list together and
 * refreshes SubmitCommand. Bulk checking, unchecking by id and CheckedListChanged rerun
 * CheckSelection from the root, which recomputes each branch's IsAllChildrenSelected flag. The
 * tree nodes get this object as their selection and check manager, so they call back into it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure.Pilot;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Properties;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector
{
    public abstract class PositionsSelectorViewModelBase :  PropertyChangedBase, ICheckPositionManager, ISelectedPositionsManager, IOrgUnitNodeSelectionManager, INodeSelectionManager
    {
        protected readonly IProjectionsRepository _repository;

        private OrgStructureNodeViewModel _rootNode;
        private readonly DelegateCommand _submitCommand;
        private readonly DelegateCommand<int?> _uncheckPositionCommand;
        protected bool _isDataChanged;
        private string _infoMessage;

        /// <summary>
        /// Nodes highlighted in the tree, set only through UpdateSelection. SelectAllChildren acts
        /// on the first of them alone.
        /// </summary>
        private List<INodeViewModel> _selectedNodes = new List<INodeViewModel>();
        /// <summary>
        /// Ids of checked positions. Being a set, checking the same id twice stores it once.
        /// </summary>
        protected readonly HashSet<int> _checkedPositionsList = new HashSet<int>();
        private readonly DelegateCommand _selectAllChildrenCommand;
        protected PositionSelectorConfig _selectorConfig;

        /// <summary>
        /// Backing list for SelectedPositions and NoPositionsSelected, and for the null and count
        /// check in IsAnyPositionSelected.
        /// </summary>
        protected abstract IList GetSelectedPositions();

        protected abstract void AddSelectedPosition(int positionId, DateTime? deadline = null);

        protected abstract void RemoveSelectedPosition(int positionId);

        public event EventHandler<EventArgs> CheckedListChanged;

        protected PositionsSelectorViewModelBase(IProjectionsRepository repository, int rootId = 0,
            PositionSelectorConfig selectorConfig = null)
        {
            // The config is set before BuildOrgStructure runs, because building the tree reads
            // ShowGroups. A null config falls back to Default, which hides groups.
            _selectorConfig = selectorConfig ?? PositionSelectorConfig.Default;
            if (repository == null)
            {
                throw new ArgumentNullException(nameof(repository));
            }
            RootId = rootId;
            _repository = repository;
            _submitCommand = new DelegateCommand(Submit, CanSubmit);
            // These lambdas read RootNode when they run, not when they are created, so they act on
            // whatever tree is current at that moment.
            CollapseAllCommand = new DelegateCommand(() => RootNode.CollapseAll());
            ExpandAllCommand = new DelegateCommand(() => RootNode.ExpandAll());
            // BuildOrgStructure is virtual and runs inside this constructor, so an override
            // executes before the body of the derived constructor. It can only rely on fields set
            // by this base class, and on fields the derived class initializes in its declarations.
            BuildOrgStructure();
            _selectAllChildrenCommand = new DelegateCommand(SelectAllChildren);
            _uncheckPositionCommand =  new DelegateCommand<int?>(UncheckPosition);
        }

        /// <summary>
        /// Toggles every checkable descendant of the first selected node. If all of them are
        /// already selected it unchecks them all; otherwise it checks every one. For example, with
        /// two of three checked, all three become checked. It then recomputes the flags for the
        /// whole tree.
        /// </summary>
        private void SelectAllChildren()
        {
            var selectedNodeViewModel = _selectedNodes.FirstOrDefault();

            // Does nothing when no node is selected or the node is a leaf.
            if (selectedNodeViewModel == null || !selectedNodeViewModel.HasChildren)
            {
                return;
            }
            var children = GetChildren(selectedNodeViewModel);

            if (selectedNodeViewModel.IsAllChildrenSelected)
            {
                children.ForEach(c => c.IsChecked = false);
            }
            else
            {
                children.ForEach(c => c.IsChecked = true);
            }

            NotifyOfCheckedListChanged();

        }

        /// <summary>
        /// Sets IsAllChildrenSelected for a node and, recursively, for every node below it. The
        /// flag starts true and turns false when any checkable direct child is unchecked or any
        /// child branch is not fully selected. For example, a department with one checked and one
        /// unchecked position gets false. A node with no checkable descendants stays true.
        /// </summary>
        private void CheckSelection(INodeViewModel nodeViewModel)
        {
            nodeViewModel.IsAllChildrenSelected = true;
            foreach (var orgStructureChildNode in nodeViewModel.Children.OfType<INodeViewModel>())
            {
                if (orgStructureChildNode.HasChildren)
                {
                    CheckSelection(orgStructureChildNode);
                    // A branch counts as selected only when its own descendants are
                    // all selected.
                    if (!orgStructureChildNode.IsAllChildrenSelected)
                    {
                        nodeViewModel.IsAllChildrenSelected = false;
                    }
                }

                // Children that cannot be checked do not count against the flag.
                if (orgStructureChildNode.CanBeChecked && !orgStructureChildNode.IsChecked)
                {
                    nodeViewModel.IsAllChildrenSelected = false;
                }
            }
        }

        /// <summary>
        /// Collects every checkable node below the given node, depth-first, with a node's
        /// descendants added before the node itself. Nodes that have children are included too when
        /// they can be checked themselves.
        /// </summary>
        private List<INodeViewModel> GetChildren(INodeViewModel nodeViewModel)
        {
            var parentNode = nodeViewModel;
            var children = new List<INodeViewModel>();
            foreach (var orgStructureChildNode in parentNode.Children.OfType<INodeViewModel>())
            {
                if (orgStructureChildNode.HasChildren)
                {
                    children.AddRange(GetChildren(orgStructureChildNode));
                }
                if (orgStructureChildNode.CanBeChecked)
                {
                    children.Add(orgStructureChildNode);
                }
            }
            return children;
        }

        /// <summary>
        /// Keeps the existing list when the new one holds the same nodes in any order. A null
        /// selection is stored as an empty list, so later reads never see null.
        /// </summary>
        public void UpdateSelection(List<INodeViewModel> newSelection)
        {
            if (_selectedNodes.SequenceEqualIgnoreOrder(newSelection))
            {
                return;
            }

            _selectedNodes = newSelection ?? new List<INodeViewModel>();
        }

        public ICommand CollapseAllCommand { get; }
        public ICommand ExpandAllCommand { get; }

        public ICommand UncheckPositionCommand
        {
            get { return _uncheckPositionCommand; }
        }

        public ICommand SelectAllChildrenCommand
        {
            get { return _selectAllChildrenCommand; }
        }

        /// <summary>
        /// Marks the data as changed and makes SubmitCommand ask CanSubmit again.
        /// </summary>
        public void Invalidate()
        {
            _isDataChanged = true;
            _submitCommand?.RaiseCanExecuteChanged();
        }

        public ICommand SubmitCommand
        {
            get { return _submitCommand; }
        }

        public IList SelectedPositions => GetSelectedPositions();

        public INodeSelectionConfig Config => _selectorConfig;

        /// <summary>
        /// Calls the subclass's GetSelectedPositions on each read rather than caching the result.
        /// </summary>
        public bool NoPositionsSelected => SelectedPositions.Count == 0;

        public virtual bool IsNew
        {
            get { return true; }
        }

        public OrgStructureNodeViewModel RootNode
        {
            get { return _rootNode; }
            set
            {
                _rootNode = value;
                NotifyOfPropertyChange(nameof(RootNode));
            }
        }

        public string InfoMessage
        {
            get { return _infoMessage; }
            set
            {
                _infoMessage = value;
                NotifyOfPropertyChange(nameof(InfoMessage));
            }
        }

        protected int RootId { get; set; }
        public virtual bool CanSelectAllChildren => false;

        /// <summary>
        /// Loads the unit at RootId (0 by default) and wraps a clone of it as the root node,
        /// passing this object as both managers. When groups are shown, it adds a groups branch
        /// under the root that is built from the uncloned unit.
        /// </summary>
        protected virtual void BuildOrgStructure()
        {
            var rootNode = _repository.GetOrganisationUnit(RootId);
            RootNode = new OrgStructureNodeViewModel(rootNode.Clone(), null, this, _repository, this, false, true);
            if (_selectorConfig.ShowGroups)
            {
                RootNode.AddChildNode(new OrgStructureGroupsRootNodeViewModel(rootNode, RootNode, this, _repository, this, true, true));
            }
        }

        public HashSet<int> CheckedList => _checkedPositionsList;

        /// <summary>
        /// Changes only the checked-id set. It raises CheckedListChanged and rechecks the tree only
        /// when the id was present, so a null or unknown id does nothing.
        /// </summary>
        protected void UncheckPosition(int? positionId)
        {
            if (!positionId.HasValue)
            {
                return;
            }

            if (_checkedPositionsList.Contains(positionId.Value))
            {
                _checkedPositionsList.Remove(positionId.Value);
                NotifyOfCheckedListChanged();
            }
        }

        /// <summary>
        /// Listeners are notified first, and then the IsAllChildrenSelected flags are recomputed
        /// from the root, so handlers may run while the flags are still stale.
        /// </summary>
        protected void NotifyOfCheckedListChanged()
        {
            CheckedListChanged?.Invoke(this, new EventArgs());
            CheckSelection(RootNode);
        }

        /// <summary>
        /// Called when a node's check state changes. It keeps the checked-id set and the subclass's
        /// selected list in step. It then refreshes NoPositionsSelected and SubmitCommand, but does
        /// not raise CheckedListChanged.
        /// </summary>
        public void OnPositionIsCheckedChanged(OrgStructureNodeViewModelBase position)
        {
            if (position.IsChecked)
            {
                _checkedPositionsList.Add(position.Id);
                AddSelectedPosition(position.Id);
            }
            else
            {
                _checkedPositionsList.Remove(position.Id);
                RemoveSelectedPosition(position.Id);
            }

            NotifyOfPropertyChange(nameof(NoPositionsSelected));
            _submitCommand.RaiseCanExecuteChanged();
        }

        private void Submit()
        {
            CloseView(true);
        }

        /// <summary>
        /// SubmitCommand is enabled only while at least one position is selected.
        /// OnPositionIsCheckedChanged and Invalidate make it ask again.
        /// </summary>
        protected virtual bool CanSubmit()
        {
            return IsAnyPositionSelected();
        }

        protected virtual bool IsAnyPositionSelected()
        {
            return SelectedPositions != null && SelectedPositions.Count > 0;
        }

        public void SelectNode(int nodeId)
        {
            throw new NotImplementedException(GetType().FullName);
        }

        public List<INodeViewModel> SelectedNodes => _selectedNodes;
    }
}
