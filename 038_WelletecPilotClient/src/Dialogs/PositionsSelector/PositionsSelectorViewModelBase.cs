/*
 * Base view model for a dialog that picks positions from an organisation tree. The constructor
 * builds the tree, and its nodes report tick changes to OnPositionIsCheckedChanged, which keeps
 * the set of ticked ids and the derived class's selected list in step and re-evaluates the submit
 * command. Changes made outside the tree, such as unticking from the selected list or select-all,
 * go through NotifyOfCheckedListChanged. It raises CheckedListChanged so each node re-reads its
 * tick from CheckedList, then recomputes the all-selected flags from the root down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Client.SharingSettings;
using Welletec.Pilot.Client.Dialogs.SharingSettings.OrgStructure;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Common;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure;

namespace Welletec.Pilot.Client.Dialogs.PositionsSelector
{
    public abstract class PositionsSelectorViewModelBase : PropertyChangedBase, ICheckPositionManager, ISelectedPositionsManager, IOrgUnitNodeSelectionManager, INodeSelectionManager
    {
        protected readonly IProjectionsRepository _repository;
        private OrgStructureNodeViewModel _rootNode;
        /// <summary>
        /// Ids of ticked nodes, shared with every node through CheckedList; being a HashSet, adding
        /// the same id twice has no effect.
        /// </summary>
        protected readonly HashSet<int> _checkedPositionsList = new HashSet<int>();
        private readonly DelegateCommand _submitCommand;
        private readonly DelegateCommand<int?> _uncheckPositionCommand;
        protected bool _isDataChanged;
        private string _infoMessage;
        private readonly DelegateCommand _selectAllChildrenCommand;
        protected PositionSelectorConfig _selectorConfig;

        public event EventHandler<EventArgs> CheckedListChanged;

        protected abstract IList GetSelectedPositions();

        protected abstract void AddSelectedPosition(int positionId, string positionDisplayName, DateTime? deadline = null);

        protected abstract void RemoveSelectedPosition(int positionId);

        /// <summary>
        /// Nodes currently highlighted in the tree, replaced by UpdateSelection; SelectAllChildren
        /// reads only the first of them.
        /// </summary>
        private List<INodeViewModel> _selectedNodes = new List<INodeViewModel>();

        protected PositionsSelectorViewModelBase(IProjectionsRepository repository, int rootId = 0, PositionSelectorConfig selectorConfig = null)
        {
            // Falls back to a fresh default, so _selectorConfig is never null when
            // BuildOrgStructure reads ShowGroups.
            _selectorConfig = selectorConfig ?? PositionSelectorConfig.Default;

            if (repository == null)
            {
                throw new ArgumentNullException("repository");
            }

            RootId = rootId;
            _repository = repository;
            // Created before the tree is built; OnPositionIsCheckedChanged calls this command
            // without a null check.
            _submitCommand = new DelegateCommand(Submit, CanSubmit);

            // Virtual call from the constructor: an override runs before any derived constructor
            // body, so it can rely only on RootId, _repository and _selectorConfig.
            BuildOrgStructure();

            _selectAllChildrenCommand = new DelegateCommand(SelectAllChildren);

            _uncheckPositionCommand = new DelegateCommand<int?>(UncheckPosition);
        }

        /// <summary>
        /// Toggles every tickable descendant of the first highlighted node: if all were already
        /// selected they are all unticked, otherwise all are ticked. Example: children A ticked and
        /// B unticked give IsAllChildrenSelected false, so both become ticked, and a second call
        /// unticks both. Does nothing when nothing is highlighted or the node has no children.
        /// </summary>
        private void SelectAllChildren()
        {
            var item = _selectedNodes.FirstOrDefault();
            if (item != null && item.HasChildren)
            {
                var children = GetChildren(item);
                var checkedState = !item.IsAllChildrenSelected;
                foreach (var n in children)
                    n.IsChecked = checkedState;
                NotifyOfCheckedListChanged();
            }
        }

        /// <summary>
        /// Marks a node all-selected only when every tickable descendant is ticked and every
        /// branch below it is also all-selected.
        /// </summary>
        private void CheckSelection(INodeViewModel nodeViewModel)
        {
            // Starts true and is only ever lowered, so a node with no tickable descendants counts
            // as all-selected.
            nodeViewModel.IsAllChildrenSelected = true;
            foreach (var node in nodeViewModel.Children.OfType<INodeViewModel>())
            {
                if (node.HasChildren)
                {
                    // Recurse first so the child's own flag is current before it is read.
                    CheckSelection(node);
                    if (!node.IsAllChildrenSelected)
                        nodeViewModel.IsAllChildrenSelected = false;
                }
                if (node.CanBeChecked && !node.IsChecked)
                    nodeViewModel.IsAllChildrenSelected = false;
            }
        }

        /// <summary>
        /// Flattens the subtree depth-first and keeps only nodes that can be ticked; a tickable
        /// parent is added after its own descendants.
        /// </summary>
        private List<INodeViewModel> GetChildren(INodeViewModel nodeViewModel)
        {
            INodeViewModel node = nodeViewModel;
            var list = new List<INodeViewModel>();
            foreach (var n in node.Children.OfType<INodeViewModel>())
            {
                if (n.HasChildren)
                    list.AddRange(GetChildren(n));
                if (n.CanBeChecked)
                    list.Add(n);
            }

            return list;
        }

        /// <summary>
        /// Keeps the existing list when the new one holds the same nodes in any order; a null
        /// selection is stored as an empty list.
        /// </summary>
        public void UpdateSelection(List<INodeViewModel> newSelection)
        {
            if (_selectedNodes.SequenceEqualIgnoreOrder(newSelection))
            {
                return;
            }
            _selectedNodes = newSelection ?? new List<INodeViewModel>();
        }

        public ICommand UncheckPositionCommand { get { return _uncheckPositionCommand; } }

        public ICommand SelectAllChildrenCommand { get { return _selectAllChildrenCommand; } }

        /// <summary>
        /// Flags the data as changed and makes bound controls re-query CanSubmit.
        /// </summary>
        public void Invalidate()
        {
            _isDataChanged = true;
            if (_submitCommand != null)
            {
                _submitCommand.RaiseCanExecuteChanged();
            }
        }

        public ICommand SubmitCommand
        {
            get { return _submitCommand; }
        }

        /// <summary>
        /// Read from the derived class on each access; the UI learns that NoPositionsSelected
        /// changed only through the notification in OnPositionIsCheckedChanged.
        /// </summary>
        public IList SelectedPositions
        {
            get { return GetSelectedPositions(); }
        }

        public INodeSelectionConfig Config => _selectorConfig;

        public bool NoPositionsSelected
        {
            get { return SelectedPositions.Count == 0; }
        }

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
                NotifyOfPropertyChange("RootNode");
            }
        }

        public string InfoMessage
        {
            get { return _infoMessage; }
            set
            {
                _infoMessage = value;
                NotifyOfPropertyChange("InfoMessage");
            }
        }

        protected int RootId { get; set; }

        public virtual bool CanSelectAllChildren
        {
            get { return false; }
        }

        /// <summary>
        /// The root node gets a clone of the unit, while the groups branch gets the repository's
        /// own instance. False means positions without a person are still shown, and the groups
        /// branch is attached only when the config asks for it.
        /// </summary>
        protected virtual void BuildOrgStructure()
        {
            INOrganisationUnit rootPosition = _repository.GetOrganisationUnit(RootId);

            RootNode = new OrgStructureNodeViewModel(rootPosition.Clone(), null, this, _repository, this, false);
            if (_selectorConfig.ShowGroups)
            {
                RootNode.AddChildNode(new OrgStructureGroupsRootNodeViewModel(rootPosition, RootNode, this, _repository, this, true));
            }
        }

        public HashSet<int> CheckedList
        {
            get { return _checkedPositionsList; }
        }

        /// <summary>
        /// A null id, or an id that is not ticked, is ignored. Otherwise the id leaves the set, and
        /// the broadcast makes the matching node read itself as unticked.
        /// </summary>
        protected void UncheckPosition(int? positionId)
        {
            if (positionId == null) return;
            if (_checkedPositionsList.Contains(positionId.Value))
            {
                _checkedPositionsList.Remove(positionId.Value);
                NotifyOfCheckedListChanged();
            }
        }

        /// <summary>
        /// The event goes first because CheckSelection reads the IsChecked values that nodes set in
        /// response to it.
        /// </summary>
        protected void NotifyOfCheckedListChanged()
        {
            CheckedListChanged?.Invoke(this, new EventArgs());
            CheckSelection(RootNode);
        }

        /// <summary>
        /// Called by a node when its tick changes. The id set and the derived list are updated
        /// together, with the node title as display name and no deadline.
        /// </summary>
        public void OnPositionIsCheckedChanged(OrgStructureNodeViewModel position)
        {
            if (position.IsChecked)
            {
                _checkedPositionsList.Add(position.Id);
                AddSelectedPosition(position.Id, position.Title);
            }
            else
            {
                _checkedPositionsList.Remove(position.Id);
                RemoveSelectedPosition(position.Id);
            }

            NotifyOfPropertyChange("NoPositionsSelected");
            _submitCommand.RaiseCanExecuteChanged();
        }

        private void Submit()
        {
            CloseView(true);
        }

        /// <summary>
        /// Submit is enabled only while at least one position is selected; derived classes may
        /// change this rule.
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

        public List<INodeViewModel> SelectedNodes
        {
            get { return _selectedNodes; }
        }
    }
}
