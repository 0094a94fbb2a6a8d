/*
 * Holds one node of a search-set condition tree for the search panel: an ordered list of child
 * items joined by a logical operator. The children are expressions, nested groups,
 * collision-journal expressions and search-set references. Commands bound by the view create blank
 * children or remove a child by Id. Each add or remove goes through OnItemAdded or OnItemRemoved,
 * which recompute the group's validity and pass the change on to the shared SearchPanelViewModel;
 * InvalidateChildren then refreshes each child's IsLast. GetGroupState walks the tree to build the
 * serializable state, sending journal and reference items to caller-supplied lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using Welletec.Pilot.Bim.Search.SDK.Serialization;
using Welletec.Pilot.BimUtils.BimSearchService;
using Welletec.Pilot.BimUtils.CollisionDetector.CollisionSearchService;
using Welletec.Pilot.BimViewer.Converters;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel.Field;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel.Field.Abstractions;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel.ViewModels;
using Welletec.Pilot.SDK;
using Welletec.Prism.Commands;

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel
{
    public class GroupViewModel : SearchPanelItemBase
    {
        private SearchSetLogicalOperator _logicalOperator;
        /// <summary>
        /// The parameter is nullable; AddBlankItem returns without any change when it is null.
        /// </summary>
        private readonly DelegateCommand<SearchSetItemType?> _addItemCommand;
        private readonly DelegateCommand _addJournalItemCommand;
        private readonly DelegateCommand _addSearchSetReferenceCommand;
        private readonly DelegateCommand<string> _removeItemCommand;
        private readonly SearchPanelViewModel _searchPanelViewModel;
        private readonly ISearchSetFieldsInfoProvider _fieldsInfoProvider;
        private readonly ISearchSetReferencesSolver _searchSetReferencesSolver;

        /// <summary>
        /// Children in display order; each child's index here gives its SequenceNumber and decides
        /// its IsLast.
        /// </summary>
        public ObservableCollection<SearchPanelItemBase> Items { get; set; } = new ObservableCollection<SearchPanelItemBase>();

        public GroupViewModel(SearchPanelViewModel searchPanelViewModel, GroupViewModel parent,
            ISearchSetFieldsInfoProvider fieldsInfoProvider, IType journalType, ISearchSetReferencesSolver searchSetReferencesSolver) : base(parent, SearchSetItemType.Group)
        {
            // journalType is optional; nested groups created by AddBlankGroup pass null and so get
            // no journal icon.
            if (journalType != null)
            {
                // JournalIcon is a plain auto-property that raises no notification itself, so the
                // change is raised by hand on the next line.
                JournalIcon = ByteImageConverter.Convert(journalType.SvgIcon);
                NotifyOfPropertyChange(nameof(JournalIcon));
            }

            _searchPanelViewModel = searchPanelViewModel;
            _fieldsInfoProvider = fieldsInfoProvider;
            _searchSetReferencesSolver = searchSetReferencesSolver;
            _addItemCommand = new DelegateCommand<SearchSetItemType?>(AddBlankItem);
            _addJournalItemCommand = new DelegateCommand(AddBlankJournalItem);
            _addSearchSetReferenceCommand = new DelegateCommand(AddSearchSetReference);
            _removeItemCommand = new DelegateCommand<string>(RemoveItem);

            // A new group starts valid even though Items is empty; the first add or remove
            // recomputes IsValid from whether Items has any entry.
            IsValid = true;
        }

        public SearchSetLogicalOperator LogicalOperator
        {
            get { return _logicalOperator; }
            set
            {
                if (_logicalOperator == value)
                    return;

                _logicalOperator = value;
                NotifyOfPropertyChange(nameof(LogicalOperator));
            }
        }

        public SearchPanelViewModel SearchPanelViewModel => _searchPanelViewModel;

        public bool IsRootGroup => ParentGroup == null;

        public ImageSource JournalIcon { get; set; }

        public ICommand AddItemCommand => _addItemCommand;

        public ICommand AddJournalItemCommand => _addJournalItemCommand;

        public ICommand AddSearchSetReferenceCommand => _addSearchSetReferenceCommand;

        public ICommand RemoveItemCommand => _removeItemCommand;

        /// <summary>
        /// Adds a child built elsewhere, dispatching on its runtime type; an item of any other type
        /// is not added, but the children are still invalidated. Unlike the blank-item paths,
        /// expressions added here get no default category.
        /// </summary>
        public void AddItem(SearchPanelItemBase item)
        {
            switch (item)
            {
                case GroupViewModel model:
                    AddGroup(model);
                    break;
                case ExpressionViewModel expressionViewModel:
                    AddExpression(expressionViewModel);
                    break;
                case CollisionExpressionViewModel expressionViewModel:
                    AddSearchItem(expressionViewModel);
                    break;
                case SearchSetReferenceViewModel searchSetReferenceViewModel:
                    AddSearchItem(searchSetReferenceViewModel);
                    break;
            }

            // After an append the previous last child is no longer last, so IsLast is refreshed on
            // every child.
            InvalidateChildren();
        }

        public void InvalidateChildren()
        {
            foreach (var item in Items)
                item.Invalidate();
        }

        /// <summary>
        /// LeafExpression adds one blank expression to this group; Group adds a nested group that
        /// already holds one blank expression; any other type adds nothing.
        /// </summary>
        private void AddBlankItem(SearchSetItemType? type)
        {
            if (!type.HasValue)
                return;

            if (type.HasValue)
            {
                switch (type.Value)
                {
                    case SearchSetItemType.LeafExpression:
                        AddBlankExpressionTo(this);
                        break;
                    case SearchSetItemType.Group:
                        AddBlankGroup();
                        break;
                }
            }

            InvalidateChildren();
        }

        private void AddBlankJournalItem()
        {
            var expressionViewModel = new CollisionExpressionViewModel(this, SearchPanelViewModel.CollisionJournalReferencesOptions);

            AddSearchItem(expressionViewModel);

            InvalidateChildren();
        }

        private void AddSearchSetReference()
        {
            var expressionViewModel = new SearchSetReferenceViewModel(this, SearchPanelViewModel.SearchSetReferencesOptions, _searchSetReferencesSolver);

            AddSearchItem(expressionViewModel);

            InvalidateChildren();
        }

        private void RemoveItem(string id)
        {
            // The first child whose Id equals the given string is removed; an unknown Id leaves
            // the group unchanged.
            var item = Items.FirstOrDefault(x => x.Id.Equals(id));

            if (item == null)
                return;

            Items.Remove(item);
            // OnItemRemoved runs after the removal, so IsValid reflects the smaller collection;
            // removing the only child makes the group invalid.
            OnItemRemoved(item);

            InvalidateChildren();
        }

        /// <summary>
        /// Plain expressions and nested groups go into the state's Items in display order, while
        /// collision-journal expressions and search-set references are appended to the caller's
        /// lists. A null list drops those items. Example: root [expr, group{expr, journal},
        /// journal] with a non-null journals list gives two state items and one journal entry.
        /// </summary>
        public SearchSetGroupState GetGroupState(List<CollisionSearchSetExpressionState> journals, List<SearchSetReferenceExpressionState> searchSetReferences)
        {
            var state = new SearchSetGroupState();
            var items = new List<SearchSetStateItem>();

            foreach (var item in Items)
            {
                switch (item)
                {
                    case ExpressionViewModel model:
                        var expressionState = model.GetExpressionState();
                        items.Add(expressionState);
                        break;
                    case GroupViewModel groupViewModel:
                        // Nested groups receive null lists, so journal and reference items below
                        // the top level are left out of both lists.
                        var groupState = groupViewModel.GetGroupState(null, null);
                        items.Add(groupState);
                        break;
                    case CollisionExpressionViewModel collisionExpressionViewModel:
                        // continue moves on to the next child without recording this one anywhere.
                        if (journals == null)
                            continue;

                        var journalItem = collisionExpressionViewModel.GetExpressionState();
                        journals.Add(journalItem);
                        break;
                    case SearchSetReferenceViewModel x:

                        if (searchSetReferences == null)
                            continue;

                        var s = x.GetExpressionState();
                        searchSetReferences.Add(s);
                        break;
                }
            }

            state.GroupingOperator = LogicalOperator;
            state.Items = items;
            return state;
        }

        /// <summary>
        /// Recomputes IsValid first, then lets the panel react to the new item.
        /// </summary>
        public void OnItemAdded(SearchPanelItemBase item)
        {
            InvalidateIsValidGroup();
            _searchPanelViewModel.OnItemAdded(item);
        }

        public void OnItemRemoved(SearchPanelItemBase item)
        {
            InvalidateIsValidGroup();
            _searchPanelViewModel.OnItemRemoved(item);
        }

        /// <summary>
        /// Passes a child's validation change straight to the panel.
        /// </summary>
        public void OnExpressionValidationValueChanged()
        {
            _searchPanelViewModel.OnExpressionValidationValueChanged();
        }

        /// <summary>
        /// Flattens the subtree depth-first in display order and returns only LeafExpression items;
        /// groups are descended into but not included, and items of any other ItemType are skipped.
        /// Example: [A, group{B, group{C}}] yields A, B, C.
        /// </summary>
        public List<SearchPanelItemBase> FindAllChildItemsRecursively()
        {
            var items = new List<SearchPanelItemBase>();

            foreach (var item in Items)
                switch (item.ItemType)
                {
                    case SearchSetItemType.LeafExpression:
                        items.Add(item);
                        break;
                    case SearchSetItemType.Group:
                        var viewModels = ((GroupViewModel)item).FindAllChildItemsRecursively();
                        items.AddRange(viewModels);
                        break;
                }

            return items;
        }

        private void InvalidateIsValidGroup()
        {
            // A group is valid exactly when it has at least one child; through HasErrors an empty
            // group is reported as an error.
            IsValid = Items.Any();
        }

        private void AddBlankGroup()
        {
            // The nested group shares this group's panel, field provider and reference solver, and
            // its parent link sets its NestingLevel one level deeper.
            var groupViewModel = new GroupViewModel(_searchPanelViewModel, this, _fieldsInfoProvider, null, _searchSetReferencesSolver);

            // Adding the group first means the panel is told about the group before its blank
            // expression; the nested group turns valid when that expression is added.
            AddGroup(groupViewModel, true);
            AddBlankExpressionTo(groupViewModel);
        }

        private void AddBlankExpressionTo(GroupViewModel parent)
        {
            // The parent may be a newly created nested group rather than this one.
            var expressionViewModel = new ExpressionViewModel(_fieldsInfoProvider, parent);

            // Called on the target group, so the item lands in its Items and that group's own
            // OnItemAdded updates its validity.
            parent.AddExpression(expressionViewModel, true);
        }

        private void AddGroup(GroupViewModel group, bool isBlank = false)
        {
            Items.Add(group);
            OnItemAdded(group);
        }

        private void AddExpression(ExpressionViewModel expressionViewModel, bool isBlank = false)
        {
            Items.Add(expressionViewModel);

            if (isBlank)
            {
                // For a blank expression, the category marked default is preselected if there is
                // one, and the property is cleared so it can be picked within that category.
                var defaultFieldsGroup = _searchPanelViewModel.CategoriesOptions.FirstOrDefault(x => x.IsDefault);

                if (defaultFieldsGroup != null)
                {
                    expressionViewModel.SelectedCategoryName = defaultFieldsGroup.DisplayName;
                    expressionViewModel.SelectedPropertyName = string.Empty;
                }
            }

            OnItemAdded(expressionViewModel);
        }

        /// <summary>
        /// Append path for collision and reference items; no defaults are applied.
        /// </summary>
        private void AddSearchItem(SearchPanelItemBase expressionViewModel)
        {
            Items.Add(expressionViewModel);
            OnItemAdded(expressionViewModel);
        }
    }
}
