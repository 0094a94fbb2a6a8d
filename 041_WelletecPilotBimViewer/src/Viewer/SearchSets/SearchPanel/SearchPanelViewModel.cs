/*
 * Keeps the state of a search-set editing panel: a tree of groups and expressions, plus
 * collision-journal and search-set reference items, that can be loaded from a stored
 * SearchSetStateEx, turned back into one, and run against the model. Construction opens a default
 * set with one empty expression. Later the data update service supplies the model search service
 * through SearchServiceUpdated and model part changes through ModelPartStateUpdated; the latter
 * reloads the category and property lists and rebinds existing expressions. Items added to or
 * removed from the tree are tracked in a flat dictionary, and that dictionary, together with the
 * loading, searching and version flags, decides whether the search command is enabled. A search
 * runs on a worker task, and its result comes back through the context dispatcher to update the
 * found count and the result listener.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Welletec.Pilot.Bim.DataProvider.Data;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.Bim.Search.SDK;
using Welletec.Pilot.Bim.Search.SDK.ModelProperties;
using Welletec.Pilot.Bim.Search.SDK.Serialization;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.BimSearchService;
using Welletec.Pilot.BimUtils.CollisionDetector.CollisionSearchService;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using Welletec.Pilot.BimViewer.SDK.Search;
using Welletec.Pilot.BimViewer.Viewer.CollisionsDetector;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel.Field;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel.Field.Abstractions;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchSetsTab;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel.ViewModels;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.Common;
using IContextThreadDispatcher = Welletec.Pilot.BimViewer.Controls.Tools.IContextThreadDispatcher;
using Welletec.Pilot.SDK;
using Welletec.Prism.Commands;
using log4net;
using Welletec.Pilot.BimViewer.Properties;

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel
{
    public class SearchPanelViewModel : PropertyChangedBase, ISearchPanelUpdater
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(SearchPanelViewModel));

        /// <summary>
        /// Flat index of the items in the tree, keyed by item Id, with the root group itself never
        /// added. CanSearch needs it non-empty with every entry valid, and
        /// UpdatePropertiesComboBoxes reads the expressions to rebind from it.
        /// </summary>
        private readonly Dictionary<string, SearchPanelItemBase> _childViewModels = new Dictionary<string, SearchPanelItemBase>();
        private readonly IType _journalType;
        private readonly ISearchItemsService _searchItemsService;
        private readonly ISearchSetReferencesSolver _searchSetReferencesSolver;
        private readonly ISearchResultListener _resultListener;
        private readonly IContextThreadDispatcher _dispatcher;
        /// <summary>
        /// Null until SearchServiceUpdated supplies a service. While it is null, CanSearch returns
        /// false and model part changes do not reload the field list.
        /// </summary>
        private IModelSearchServiceEx _modelSearchService;
        private readonly ICollisionsJournalsService _collisionJournalsService;
        private readonly ISearchSetFieldsInfoProvider _fieldsInfoProvider;
        private readonly IUpdateDataService _updateDataService;
        /// <summary>
        /// Wraps this instance together with the dialog service's dispatcher. This wrapper, not
        /// this object directly, is what the update data service is subscribed to.
        /// </summary>
        private readonly ISearchPanelUpdater _searchPanelUpdater;
        private readonly IDialogService _dialogService;
        private readonly DelegateCommand _searchAllCommand;
        private bool _isModelLoaded;
        private bool _isLoading;
        private bool _isSearching;
        private List<ComboboxOption<SearchSetLogicalOperator>> _logicalOperatorsOptions = new List<ComboboxOption<SearchSetLogicalOperator>>();
        private ObservableCollection<SearchSetFieldsGroup> _categoriesOptions = new ObservableCollection<SearchSetFieldsGroup>();
        private GroupViewModel _rootGroupViewModel = null;
        private string _rootSearchSetName;
        /// <summary>
        /// Starts true so that the constructor's call to OpenSearchSet is not skipped.
        /// ModelPartStateUpdated may later set it false, which blocks both opening sets and
        /// searching.
        /// </summary>
        private bool _isActualVersion = true;
        private string _foundCountText = string.Empty;
        /// <summary>
        /// Опции для видов со ссылками на наборы
        /// </summary>
        public ObservableCollection<ComboboxOption<Guid>> SearchSetReferencesOptions { get; } = new ObservableCollection<ComboboxOption<Guid>>();
        /// <summary>
        /// Опции для видов с коллизиями
        /// </summary>
        public ObservableCollection<ComboboxOption<Guid>> CollisionJournalReferencesOptions { get; } = new ObservableCollection<ComboboxOption<Guid>>();
        /// <summary>
        /// Состояние панели поиска по набору
        /// </summary>
        public SearchPanelViewModel(ISearchResultListener resultListener,
            IContextThreadDispatcher dispatcher,
            IUpdateDataService updateDataService,
            IDialogService dialogService,
            ICollisionsJournalsService collisionJournalsService,
            IType journalType,
            ISearchItemsService searchItemsService,
            ISearchSetReferencesSolver searchSetReferencesSolver)
        {
            _journalType = journalType;
            _searchItemsService = searchItemsService;
            _searchSetReferencesSolver = searchSetReferencesSolver;
            _resultListener = resultListener ?? throw new ArgumentNullException(nameof(resultListener));
            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            // The command asks CanSearch each time it is invalidated, so every state change that
            // affects searching has to end in InvalidateSearchCommands.
            _searchAllCommand = new DelegateCommand(SearchAll, CanSearch);
            _dialogService = dialogService;
            _collisionJournalsService = collisionJournalsService;
            _updateDataService = updateDataService;
            _searchPanelUpdater = new DispatchingSearchPanelUpdater(this, _dialogService.Dispatcher);
            _updateDataService.Subscribe(_searchPanelUpdater);
            _rootGroupViewModel = null;

            _fieldsInfoProvider = new SearchSetFieldInfoProvider();
            FillLogicalOperatorsOptions();
            // Runs before the update events are hooked. This puts the default set with one empty
            // expression in place before any option refresh reads RootGroupViewModel.Items.
            OnModelLoaded();
            searchItemsService.DataObjectsUpdated += OnSearchItemsServiceDataObjectsUpdated;
            collisionJournalsService.DataObjectsUpdated += OnCollisionJournalsServiceDataObjectsUpdated;
        }

        private void OnCollisionJournalsServiceDataObjectsUpdated(object sender, EventArgs e)
        {
            // Rebuilds the journal options and points collision items at the new option objects.
            UpdateComboBoxOptions<CollisionExpressionViewModel>(CollisionJournalReferencesOptions, _collisionJournalsService.GetAllCollisionJournals);
        }

        private void OnSearchItemsServiceDataObjectsUpdated(object sender, EventArgs e)
        {
            UpdateComboBoxOptions<SearchSetReferenceViewModel>(SearchSetReferencesOptions, _searchItemsService.GetAllSearchSets);
            // A renamed or removed stored set changes the name shown for the open set.
            UpdateRootSearchSetName();
        }

        /// <summary>
        /// Recreates an options collection from the current data objects while keeping each item's
        /// selection. Only direct children of the root group of the given view model type are
        /// considered. Selections are remembered by Guid before the collection is cleared, and each
        /// item whose Guid still exists then gets the new option object with that Guid. Example:
        /// two items select set X and one selects deleted set Y; after the refresh both X items
        /// hold the new X option, while the Y item keeps its old option object, which is no longer
        /// in the collection.
        /// </summary>
        private void UpdateComboBoxOptions<TViewModel>(ObservableCollection<ComboboxOption<Guid>> optionsObservableCollection, Func<IEnumerable<IDataObject>> getRefDataObjectsFunc) where TViewModel : SearchPanelReferenceItemBase
        {
            var selectedRefs = RootGroupViewModel.Items
                .OfType<TViewModel>()
                .Where(vm => vm.SelectedOption != null)
                .GroupBy(vm => vm.SelectedOption.Value)
                .ToDictionary(group => group.Key, group => group.ToArray());

            // Clearing here does not lose the selections, because they were captured in
            // selectedRefs above.
            optionsObservableCollection.Clear();

            foreach (var searchSet in getRefDataObjectsFunc())
            {
                var searchSetOption = new ComboboxOption<Guid>(searchSet.DisplayName, searchSet.Id);
                optionsObservableCollection.Add(searchSetOption);

                if (selectedRefs.TryGetValue(searchSetOption.Value, out var selectedVms))
                {
                    foreach (var selectedVm in selectedVms)
                    {
                        selectedVm.SelectedOption = searchSetOption;
                    }
                }
            }
        }

        /// <summary>
        /// True only when all of these hold: a model and a search service are present, nothing is
        /// loading or searching, the root group is valid, and at least one tracked item exists with
        /// every tracked item valid. A tree holding only an empty root group cannot be searched,
        /// because the root is not in _childViewModels.
        /// </summary>
        private bool CanSearch()
        {
            if (IsModelLoaded
                && _modelSearchService != null
                && !IsLoading
                && !IsSearching
                && RootGroupViewModel.IsValid
                && _childViewModels.Any())
            {
                // A single invalid item anywhere in the tree disables the search.
                return _childViewModels.Values.ToList().TrueForAll(x => x.IsValid);
            }

            return false;
        }
        /// <summary>
        /// Механизм для обновления выражений
        /// </summary>
        public IUpdateDataService DataService => _updateDataService;
        /// <summary>
        /// Корневая группа выражений
        /// </summary>
        public GroupViewModel RootGroupViewModel
        {
            get { return _rootGroupViewModel; }
            set
            {
                if (_rootGroupViewModel == value)
                {
                    return;
                }

                _rootGroupViewModel = value;
                NotifyOfPropertyChange(nameof(RootGroupViewModel));
            }
        }
        /// <summary>
        /// Логические операторы для группировки выражений
        /// </summary>
        public List<ComboboxOption<SearchSetLogicalOperator>> LogicalOperatorsOptions
        {
            get { return _logicalOperatorsOptions; }
            set
            {
                _logicalOperatorsOptions = value;
                NotifyOfPropertyChange(nameof(LogicalOperatorsOptions));
            }
        }
        /// <summary>
        /// Группы категорий для выбора пользователем
        /// </summary>
        public ObservableCollection<SearchSetFieldsGroup> CategoriesOptions
        {
            get { return _categoriesOptions; }
            set
            {
                _categoriesOptions = value;
                NotifyOfPropertyChange(nameof(CategoriesOptions));
            }
        }
        /// <summary>
        /// Флаг гарантирующий, что список свойств (категории и свойства) был заполнен из модели. Если true, то выражения могут
        /// быть заполнены
        /// </summary>
        public bool IsModelLoaded
        {
            get { return _isModelLoaded; }
            set
            {
                if (_isModelLoaded == value)
                {
                    return;
                }

                _isModelLoaded = value;
                NotifyOfPropertyChange(nameof(IsModelLoaded));
            }
        }
        /// <summary>
        /// Флаг показывающий, что происходит в данный момент загрузка списка свойств геометрических элементов из хранилища.
        /// Если true, то заполнение выражений  блокируется, а кнопки "поиска" недоступны. Инициализация списка происходит
        /// при действиях с хранилищем (отмена\применение изменений)
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                if (_isLoading == value)
                {
                    return;
                }

                _isLoading = value;
                NotifyOfPropertyChange(nameof(IsLoading));
            }
        }
        /// <summary>
        /// Плаг блокирующий кнопки поиска в момент выполнения поиска
        /// </summary>
        public bool IsSearching
        {
            get { return _isSearching; }
            set
            {
                if (_isSearching == value)
                {
                    return;
                }

                _isSearching = value;
                NotifyOfPropertyChange(nameof(IsSearching));
                // Of the flags, only this one re-evaluates the command on change. Changes to
                // IsLoading and IsModelLoaded count only when a later call reaches
                // InvalidateSearchCommands.
                InvalidateSearchCommands();
            }
        }
        /// <summary>
        /// Текст со статистикой посл поиска по набору
        /// </summary>
        public string FoundCountText
        {
            get { return _foundCountText; }
            set
            {
                // Null is stored as an empty string, so setting null while the text is already
                // empty raises no change notification.
                if (_foundCountText.Equals(value ?? string.Empty))
                {
                    return;
                }

                _foundCountText = value ?? string.Empty;
                NotifyOfPropertyChange(nameof(FoundCountText));
            }
        }
        /// <summary>
        /// Флаг показывающий, что открытый набор был получен из последней версии хранилища
        /// </summary>
        public bool IsActualVersion
        {
            get { return _isActualVersion; }
            set
            {
                if (_isActualVersion == value)
                {
                    return;
                }

                _isActualVersion = value;
                NotifyOfPropertyChange(nameof(IsActualVersion));
            }
        }
        /// <summary>
        /// Id открытого набора
        /// </summary>
        public Guid RootSearchSetId { get; private set; }
        /// <summary>
        /// Наименование открытого набора
        /// </summary>
        public string RootSearchSetName
        {
            get => _rootSearchSetName;
            private set
            {
                if (value == _rootSearchSetName)
                {
                    return;
                }

                _rootSearchSetName = value;
                NotifyOfPropertyChange(nameof(RootSearchSetName));
            }
        }
        /// <summary>
        /// Команда для простого поиска элементов на модели по набору
        /// </summary>
        public ICommand SearchAllCommand => _searchAllCommand;
        /// <summary>
        /// Открыть набор выражений из хранилища
        /// </summary>
        /// <param name="searchSetStateEx">Набор с группами, выражениями и состояниями ссылок на объекты</param>
        public void OpenSearchSet(SearchSetStateEx searchSetStateEx)
        {
            // A set is not opened at all while the version is outdated or no model parts are
            // loaded; the current tree stays as it was.
            if (!IsActualVersion)
            {
                return;
            }

            RootSearchSetId = searchSetStateEx.Id;
            UpdateRootSearchSetName();

            // The index is cleared before the new tree is built, so items of the previous tree
            // stop counting for CanSearch. The recursive build then registers each nested group
            // and expression again.
            _childViewModels.Clear();
            RootGroupViewModel = BuildGroupViewModelRecursively(null, searchSetStateEx.SearchSetState.RootGroup);

            var collisionSearchSetExpressionStates = searchSetStateEx.CollisionJournalReferencesState;
            var searchSetReferenceExpressionStates = searchSetStateEx.SearchSetReferencesState;

            // Collision and reference items come in lists separate from the group tree, each with
            // a sequence number, and all of them are placed in the root group only.
            var items = new List<(SearchPanelItemBase item, int seqNum)>(collisionSearchSetExpressionStates.Count + searchSetReferenceExpressionStates.Count);

            foreach (var collisionSearchSetExpressionState in collisionSearchSetExpressionStates)
            {
                var collisionExpressionViewModel = BuildCollExpressionViewModel(collisionSearchSetExpressionState, RootGroupViewModel);
                items.Add((collisionExpressionViewModel, collisionSearchSetExpressionState.SequenceNumber));
            }

            foreach (var searchSetReferenceExpressionState in searchSetReferenceExpressionStates)
            {
                var searchSetReferenceViewModel = BuildSearchSetReferenceViewModel(searchSetReferenceExpressionState, RootGroupViewModel);
                items.Add((searchSetReferenceViewModel, searchSetReferenceExpressionState.SequenceNumber));
            }

            // Merges the two lists into one order by sequence number. Example: collisions numbered
            // 2 and 4 and references numbered 1 and 3 give reference 1, collision 2, reference 3,
            // collision 4. All of these follow the groups and expressions already built from
            // RootGroup. List.Sort is not stable, so items with equal numbers have no fixed
            // relative order.
            items.Sort((item0, item1) => item0.seqNum.CompareTo(item1.seqNum));

            foreach (var item in items)
            {
                RootGroupViewModel.Items.Add(item.item);
                OnItemAdded(item.item);
            }

            // Needed after replacing the whole tree. OnItemAdded invalidates per item, but a set
            // with no extra items would otherwise leave the command state unrefreshed.
            InvalidateSearchCommands();
        }

        private void UpdateRootSearchSetName()
        {
            // Null when no stored set is open (an empty Id, as for the default set) or when the
            // repository folder observer does not know the Id.
            RootSearchSetName = RootSearchSetId != Guid.Empty
                ? (_searchItemsService.RepositoryFolderObserver.TryGetDataObjectById(RootSearchSetId, out var rootSearchSet) ? rootSearchSet.DisplayName : null)
                : null;
        }
        /// <summary>
        /// Перевод состояния выражения из хранилища в VM-объект
        /// </summary>
        /// <param name="expression">Выражение, которое необходимо конвертировать в VM</param>
        /// <param name="parentGroup">Группа, в которой необходимо отобразить это выражение</param>
        private ExpressionViewModel BuildExpressionViewModel(SearchSetExpressionState expression, GroupViewModel parentGroup)
        {
            // The field is built from the stored name, category and data type, without predefined
            // values; those are taken from the field provider below.
            var property = new SearchSetField(expression.Field, expression.Category, expression.DataType, null);

            string value = expression.Value?.ToString();
            SearchSetField fieldState = null;

            // The provider is asked only when both category and name are stored. The default empty
            // expression skips this lookup and gets no predefined values.
            if (!string.IsNullOrEmpty(property.CategoryName)
                && !string.IsNullOrEmpty(property.Name))
            {
                fieldState = _fieldsInfoProvider.GetField(property.CategoryName, property.Name, property.DataType);
            }

            property.PredefinedValues = fieldState != null && fieldState.IsPredefinedOptionsSet
                ? fieldState.PredefinedValues
                : null;

            var defaultCategory = _fieldsInfoProvider.GetAllFieldsGroups().FirstOrDefault(x => x.IsDefault);
            // The shown category name is the provider group's Name if the group is known.
            // Otherwise it is the stored category name, and if that is empty too, the localized
            // all-categories text.
            var categoryViewModel = !string.IsNullOrEmpty(property.CategoryName) ? _fieldsInfoProvider.GetGroup(property.CategoryName) : null;
            var categoryName = categoryViewModel?.Name ?? property.CategoryName;
            var propertyName = property.Name ?? string.Empty;

            if (string.IsNullOrEmpty(categoryName))
            {
                categoryName = Resources.SearchPanelCategoryAll;
            }
            // With no stored category, the default group is selected. With a stored category the
            // provider does not know, SelectedCategory is null while its name is still shown.
            var expressionViewModel = new ExpressionViewModel(_fieldsInfoProvider, parentGroup)
            {
                SelectedCategory = (categoryViewModel == null && string.IsNullOrEmpty(property.CategoryName)) ? defaultCategory : categoryViewModel,
                SelectedCategoryName = categoryName,
                SelectedProperty = property,
                SelectedPropertyName = propertyName,
                SelectedEqualityOperator = expression.EqualityOperator,
                Value = value
            };

            // Stored values are plain strings, so the matching predefined option is found by
            // comparing the string form of its value, ignoring case. With no match, only Value
            // holds the stored text.
            if (expressionViewModel.PredefinedValuesOptions != null && expressionViewModel.PredefinedValuesOptions.Any())
            {
                var selectedPredefinedValue = expressionViewModel.PredefinedValuesOptions.FirstOrDefault(x =>
                    x.Value != null
                    && x.Value.ToString().Equals(value, StringComparison.OrdinalIgnoreCase));

                if (selectedPredefinedValue != null)
                {
                    expressionViewModel.SelectedPredefinedValueOption = selectedPredefinedValue;
                }
            }

            return expressionViewModel;
        }
        private CollisionExpressionViewModel BuildCollExpressionViewModel(
            CollisionSearchSetExpressionState expression,
            GroupViewModel parentGroup)
        {
            var collExpressionVm = new CollisionExpressionViewModel(parentGroup, CollisionJournalReferencesOptions);

            // Options are looked up by journal Guid. A Guid that is missing leaves the item with
            // nothing selected, unlike reference items, which get an option added.
            var option = collExpressionVm.Options.FirstOrDefault(o => o.Value == expression.Value);
            if (option != null)
            {
                collExpressionVm.SelectedOption = option;
            }

            return collExpressionVm;
        }

        private SearchSetReferenceViewModel BuildSearchSetReferenceViewModel(
            SearchSetReferenceExpressionState expState,
            GroupViewModel parentGroup)
        {
            var vm = new SearchSetReferenceViewModel(parentGroup, SearchSetReferencesOptions, _searchSetReferencesSolver);

            var option = vm.Options.FirstOrDefault(o => o.Value == expState.Value);
            if (option != null)
            {
                vm.SelectedOption = option;
            }
            else
            {
                // A referenced set that is not among the options is still shown, under the name
                // kept in the state, by adding an option for it to the item's Options and
                // selecting it.
                var optionToAdd = new ComboboxOption<Guid>(expState.Name, expState.Value);
                vm.Options.Add(optionToAdd);
                vm.SelectedOption = optionToAdd;
            }

            return vm;
        }

        /// <summary>
        /// Перевод состояния группы выражений
        /// </summary>
        /// <param name="parentGroupViewModel">Группа, родительская для создаваемой</param>
        /// <param name="data">Состояние группы</param>
        private GroupViewModel BuildGroupViewModelRecursively(GroupViewModel parentGroupViewModel, SearchSetGroupState data)
        {
            var groupViewModel = new GroupViewModel(this, parentGroupViewModel, _fieldsInfoProvider, _journalType, _searchSetReferencesSolver)
            {
                LogicalOperator = data.GroupingOperator
            };

            // Children are collected in a list and assigned as one new collection at the end. Each
            // child is registered in _childViewModels as it is built, so nested items are indexed
            // before their parent's Items exist. Entries that are neither groups nor expressions
            // are skipped.
            var items = new List<SearchPanelItemBase>();
            foreach (SearchSetStateItem item in data.Items)
            {
                if (item is SearchSetGroupState group)
                {
                    var groupVm = BuildGroupViewModelRecursively(groupViewModel, group);
                    items.Add(groupVm);
                    OnItemAdded(groupVm);
                }
                else if (item is SearchSetExpressionState exp)
                {
                    var expeVm = BuildExpressionViewModel(exp, groupViewModel);
                    items.Add(expeVm);
                    OnItemAdded(expeVm);
                }
            }

            groupViewModel.Items = new ObservableCollection<SearchPanelItemBase>(items);
            return groupViewModel;
        }
        /// <summary>
        /// Конвертация VM-наборов в состояние, которое можно будет сохранить в объект. Или передать в фильтр поиска
        /// </summary>
        /// <returns>Массив наборов из VM-объектов</returns>
        public SearchSetStateEx GetCurrentSearchSetState()
        {
            // These lists are passed to GetGroupState and go into the result apart from the group
            // state. This mirrors OpenSearchSet, which reads collision and reference items from
            // separate lists.
            var collisionSearchSetExpressionStates = new List<CollisionSearchSetExpressionState>();
            var searchSetReferenceExpressionStates = new List<SearchSetReferenceExpressionState>();

            // Null only if no set has been opened. Search treats null as nothing to search.
            if (RootGroupViewModel == null)
            {
                return null;
            }

            var rootGroupState = RootGroupViewModel.GetGroupState(collisionSearchSetExpressionStates, searchSetReferenceExpressionStates);

            var init = new SearchSetState()
            {
                RootGroup = rootGroupState
            };

            // Carries RootSearchSetId, so a state taken from the default set has an empty Id.
            var searchInitState = new SearchSetStateEx(RootSearchSetId,
                init,
                collisionSearchSetExpressionStates,
                searchSetReferenceExpressionStates);

            return searchInitState;
        }
        /// <summary>
        /// Запуск поиска по модели с использованием текущего состояния VM-объектов
        /// </summary>
        public void SearchAll()
        {
            // Passes int.MaxValue as the maximum result count.
            Search(int.MaxValue);
        }

        public void OnItemAdded(SearchPanelItemBase item)
        {
            // The indexer overwrites an existing Id, so adding the same item twice keeps one
            // entry. Every add clears the last found count, because that result no longer matches
            // the set.
            _childViewModels[item.Id] = item;
            item.IsAttached = true;
            FoundCountText = string.Empty;
            InvalidateSearchCommands();
        }

        public void OnItemRemoved(SearchPanelItemBase item)
        {
            // Removing a group also drops all of its descendants from the index. Without this,
            // removed nested expressions would still be checked by CanSearch and rebound by
            // UpdatePropertiesComboBoxes.
            if (item.ItemType == SearchSetItemType.Group)
            {
                foreach (var child in ((GroupViewModel)item).FindAllChildItemsRecursively())
                {
                    _childViewModels.Remove(child.Id);
                }
            }

            _childViewModels.Remove(item.Id);
            item.IsAttached = false;
            FoundCountText = string.Empty;
            InvalidateSearchCommands();
        }

        /// <summary>
        /// Called when an expression's validity changes; it re-evaluates the command and clears the
        /// stale count.
        /// </summary>
        public void OnExpressionValidationValueChanged()
        {
            InvalidateSearchCommands();
            FoundCountText = string.Empty;
        }

        private void OnModelLoaded()
        {
            // Categories are filled before the default set is opened, so its expression can pick
            // the default category. IsLoading is cleared before the set is opened.
            UpdateCategoriesOptions();
            IsModelLoaded = true;
            IsLoading = false;
            var searchSetState = CreateDefaultSearchSet();
            // An empty Id marks a set that is not stored, so RootSearchSetName becomes null for
            // it.
            OpenSearchSet(new SearchSetStateEx(Guid.Empty, searchSetState, new List<CollisionSearchSetExpressionState>(), new List<SearchSetReferenceExpressionState>()));
        }
        /// <summary>
        /// После обновления списка категорий и св-в модели, обновляет характеристики групп (Список доступных категорий, свойств категорий)
        /// и списки св-в для выбранной категории в выражениях. Если для категории были установлены предопределенные значения (например, ModelPartName), то обновляет типизацию
        /// для этих значений
        /// </summary>
        private void UpdatePropertiesComboBoxes()
        {
            // Only expressions are rebound; groups, collision items and reference items keep their
            // state.
            var expressions = _childViewModels.Values.Where(x => x.ItemType == SearchSetItemType.Expression).OfType<ExpressionViewModel>().ToArray();
            if (!expressions.Any())
            {
                return;
            }

            // Selections are captured before UpdateCategoriesOptions replaces CategoriesOptions,
            // and are then reapplied by name to each expression.
            var categoryNameByExpId = expressions.ToDictionary(x => x.Id, x => x.SelectedCategoryName);
            var propertyNameByExpId = expressions.ToDictionary(x => x.Id, x => x.SelectedPropertyName);
            var predefinedValuesByExpId = expressions.ToDictionary(x => x.Id, x => x.SelectedPredefinedValueOption);

            UpdateCategoriesOptions();

            foreach (var expressionViewModel in expressions)
            {
                var selectedCategoryName = categoryNameByExpId[expressionViewModel.Id];
                var selectedPropertyName = propertyNameByExpId[expressionViewModel.Id];
                var selectedPredefinedValueOption = predefinedValuesByExpId[expressionViewModel.Id];

                // Compares DisplayName with ordinal, case-sensitive Equals. With no match, null is
                // passed along with the remembered names.
                var selectedCategory = CategoriesOptions
                    .FirstOrDefault(x => x.DisplayName.Equals(selectedCategoryName));

                expressionViewModel.UpdatePropertiesList(
                    selectedCategory,
                    selectedCategoryName,
                    selectedPropertyName,
                    selectedPredefinedValueOption);
            }
        }

        private void InvalidateSearchCommands() => _searchAllCommand.RaiseCanExecuteChanged();
        /// <summary>
        /// Обновления списка категорий и свойств модели
        /// </summary>
        private void UpdateModelPropertiesList(ModelPartsState modelPartsState)
        {
            if (_modelSearchService == null)
            {
                return;
            }

            var propertiesList = LoadPropertiesList(modelPartsState);
            _fieldsInfoProvider.UpdateModelFields(propertiesList);
            UpdatePropertiesComboBoxes();
        }
        /// <summary>
        /// Загрузка списка категорий и свойств из хранилища через api, заполнение списка возможных значений
        /// для отдельных категорий и св-в
        /// </summary>
        private IDictionary<Guid, SearchSetField[]> LoadPropertiesList(ModelPartsState modelPartsState)
        {
            var fieldsReader = new SearchSetFieldsReader(_modelSearchService);

            // Parts listed as unloaded are left out, so their fields and their entries among the
            // ModelPartName values disappear until the parts are loaded again.
            var modelParts = modelPartsState.ModelParts
                .Where(x => !modelPartsState.UnloadedModelParts.Contains(x.Key))
                .ToDictionary(x => x.Key, x => x.Value);

            // The model part names are set on the reader as predefined values before
            // GetModelPartFields is called.
            FillPredefinedValues(fieldsReader, modelParts);

            return fieldsReader.GetModelPartFields(modelParts.Keys);
        }

        private void FillPredefinedValues(ISearchSetModelFieldsReader fieldsReader, Dictionary<Guid, string> modelParts)
        {
            // Each loaded part becomes one value, with the part Guid as Value and its name as
            // DisplayValue. Example: parts A named Walls and B named Pipes give two options shown
            // as Walls and Pipes that store A and B.
            var modelPartNamePredefinedValues = modelParts.Select(x => new SearchSetFieldValue
            {
                Value = x.Key,
                DisplayValue = x.Value
            }).ToArray();

            // Only the FieldName of this set object is used; the values and the Guid type are
            // passed again directly.
            var modelPartNamePredefinedValuesSet = new SearchSetFieldValuesSet(
                PropertyNames.ModelPartName,
                PropertyDataType.Guid,
                modelPartNamePredefinedValues);
            fieldsReader.SetPredefinedValuesForField(modelPartNamePredefinedValuesSet.FieldName, PropertyDataType.Guid, modelPartNamePredefinedValues);
        }

        private SearchSetState CreateDefaultSearchSet()
        {
            // The default set is a root AND group holding one expression with no field, no value
            // and the Unknown operator.
            return new SearchSetState
            {
                RootGroup = new SearchSetGroupState
                    {
                        GroupingOperator = SearchSetLogicalOperator.AND,
                        ItemType = SearchSetItemType.Group,
                        Items = new List<SearchSetStateItem>
                        {
                            new SearchSetExpressionState
                            {
                                Field = null,
                                Value = null,
                                EqualityOperator = SearchSetEqualityOperator.Unknown
                            }
                        }
                    }
            };
        }
        private void FillLogicalOperatorsOptions()
        {
            LogicalOperatorsOptions = new List<ComboboxOption<SearchSetLogicalOperator>>
            {
                new ComboboxOption<SearchSetLogicalOperator>(Resources.SearchPanelOperationAnd, SearchSetLogicalOperator.AND),
                new ComboboxOption<SearchSetLogicalOperator>(Resources.SearchPanelOperationOr, SearchSetLogicalOperator.OR)
            };
        }
        private void UpdateCategoriesOptions()
        {
            // Groups are ordered by SortingOrder descending, then by DisplayName. The special
            // groups get 999 below, so they come before groups with a lower order.
            var categories = _fieldsInfoProvider.GetAllFieldsGroups().ToList();
            SetLocalizedSpecialCategoryNames(categories);
            CategoriesOptions = new ObservableCollection<SearchSetFieldsGroup>(
                categories.OrderByDescending(x => x.SortingOrder)
                .ThenBy(x => x.DisplayName));
        }

        private static void SetLocalizedSpecialCategoryNames(IEnumerable<SearchSetFieldsGroup> groups)
        {
            // Changes the passed group objects in place, setting the display name and sorting
            // order of the known special categories.
            var categoriesToBeLocalized = groups
                .Where(x => BimUtils.Properties.CategoriesToBeLocalized().Contains(x.Name))
                .ToList();
            foreach (var category in categoriesToBeLocalized)
            {
                switch (category.Name)
                {
                    case "Common_Properties":
                        // Each format string receives the raw category name as its argument.
                        category.DisplayName = string.Format(Resources.CommonPropertiesFormatString, "Common_Properties");
                        category.SortingOrder = 999;
                        break;
                    case "Pset_GeometryInformation":
                        category.DisplayName = string.Format(Resources.GeometryInformationCategoryFormatString, "Pset_GeometryInformation");
                        category.SortingOrder = 999;
                        break;
                    case "Pset_ElementInformation":
                        category.DisplayName = string.Format(Resources.ElementInformationCategoryFormatString, "Pset_ElementInformation");
                        category.SortingOrder = 999;
                        break;
                    case "Pset_FileInformation":
                        category.DisplayName = string.Format(Resources.FileInformationCategoryFormatString, "Pset_FileInformation");
                        category.SortingOrder = 999;
                        break;
                    case "TrueNorth":
                        category.DisplayName = string.Format(Resources.TrueNorthCategoryFormatString, "TrueNorth");
                        category.SortingOrder = 999;
                        break;
                }
            }
        }
        private void Search(int maxCount)
        {
            // Does nothing while the version is outdated or no parts are loaded, and leaves the
            // count untouched in that case.
            if (!IsActualVersion)
            {
                return;
            }

            FoundCountText = string.Empty;
            // The state is taken on the calling thread before Task.Run, so the worker uses this
            // snapshot and not the live view models.
            var rootSearchSetStateEx = GetCurrentSearchSetState();
            if (_modelSearchService != null && rootSearchSetStateEx != null && CanSearch())
            {
                // Disables the command until OnSearchSetResult clears the flag. That happens on
                // each path below, including the two error paths.
                IsSearching = true;

                Task.Run(() =>
                {
                    try
                    {
                        var searchResult = _modelSearchService.SearchEx(rootSearchSetStateEx, null, maxCount);
                        // Results are sent back through the context dispatcher, because
                        // OnSearchSetResult changes bound properties.
                        _dispatcher.BeginInvoke(() =>
                        {
                            OnSearchSetResult(searchResult.Select(x => new ModelElementId(x.ModelPartId, x.NodeId)).ToHashSet());
                        });
                    }
                    catch (ResolveReferencesException e)
                    {
                        _logger.Error(e);
                        // First reports an empty result, so the count shows zero and the searching
                        // flag is reset. Then, on the dispatcher thread, it raises a
                        // PilotException whose message is built from the reference type and the
                        // faulty reference.
                        _dispatcher.BeginInvoke(() =>
                        {
                            OnSearchSetResult(new HashSet<IModelElementId>());
                            throw new PilotException(SearchSetUiHelper.GetResolveReferencesErrorMessage(e.Type, e.FaultyReference));
                        });
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                        // Any other failure follows the same pattern, using the original exception
                        // message.
                        _dispatcher.BeginInvoke(() =>
                        {
                            OnSearchSetResult(new HashSet<IModelElementId>());
                            throw new PilotException(e.Message);
                        });
                    }
                });
            }
        }

        private void OnSearchSetResult(IReadOnlyCollection<IModelElementId> searchResult)
        {
            // Example: a result of 12 elements gives the localized label followed by a space and
            // 12.
            FoundCountText = $"{Resources.SearchPanelLabelFoundCount} {searchResult.Count}";
            IsSearching = false;
            // Each element id is converted to an IfcNodeId of element and model part before the
            // set is passed to the listener.
            _resultListener.OnSearchSetResult(new HashSet<IfcNodeId>(searchResult.Select(x => new IfcNodeId(x.ElementId, x.ModelPartId))));
        }

        public void SearchServiceUpdated(IModelSearchServiceEx service)
        {
            // A null service is also stored, and CanSearch then disables searching again.
            _modelSearchService = service;
            InvalidateSearchCommands();
        }
        /// <summary>
        /// При изменении множества исходных объектов фильтра, необходимо пересоздать список свойств и категорий
        /// </summary>
        public void ModelPartStateUpdated(ModelPartsState state)
        {
            // When the state is not the latest version or has no loaded parts, opening sets and
            // searching are blocked, but the field list is still reloaded.
            IsActualVersion = state.IsLatestVersion && state.LoadedModelParts.Any();

            UpdateModelPropertiesList(state);
        }
    }
}
