using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Controls.Autocomplete;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgUnitsSelector;
using Welletec.Pilot.ClientCore.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls.SearchBox.SearchEditStrategy;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Collections
{
    /// <summary>
    /// The positions chosen in an org-unit field of a card, a task's participants, a stage's
    /// executors or a chat's members. The store holds OrgUnitItem rows plus one NewOrgUnitItem
    /// input entry; the value is the PositionId of each OrgUnitItem. Items added or removed are
    /// compared with the items loaded first, ignoring order, to tell whether the user changed the
    /// list.
    /// </summary>
    public class OrgUnitsListViewModel : PropertyChangedBase, IOrgUnitsListManager
    {
        #region Fields

        protected Guid? _id;

        protected readonly IProjectionsRepository _repository;

        protected readonly IObjectCardViewModelContext _objectCardViewModelContext;

        protected readonly IObjectCardDialogService _dialogService;

        protected readonly IContextWrapper _context;

        protected readonly OrgUnitAttributeConfiguration _attributeConfiguration;

        protected readonly IOrgUnitItemsCollection _orgUnitItemsCollection;

        protected readonly IChildDialogOpenOwner _childDialogOpenOwner;

        protected List<OrgUnitItemBase> _loadedExecutorItems;

        protected bool _isDataChanged;

        protected bool _isExecutorsChanged;

        private readonly DelegateCommand _showExecutorListCommand;

        private readonly DelegateCommand<IOrgUnitItemBase> _removeExecutorCommand;

        private bool _isReadonly;

        private string _instantNewOrgUnitItemInputHint;

        private IAutocompleteStrategy _orgUnitItemAutocompleteStrategy;

        #endregion

        public OrgUnitsListViewModel(IOrgUnitItemsCollection orgUnitItemsCollection,
            IChildDialogOpenOwner childDialogOpenOwner,
            IObjectCardViewModelContext objectCardViewModelContext,
            bool allowShowingCurrentPerson,
            OrgUnitAttributeConfiguration attributeConfiguration)
        {
            _objectCardViewModelContext = objectCardViewModelContext ?? throw new ArgumentNullException(nameof(objectCardViewModelContext));
            _context = _objectCardViewModelContext.Context;
            _repository = _context.GetRepository();
            _dialogService = _objectCardViewModelContext.DialogService;
            _childDialogOpenOwner = childDialogOpenOwner;
            _attributeConfiguration = attributeConfiguration;
            _orgUnitItemsCollection = orgUnitItemsCollection ?? new OrgUnitItemsCollection();
            _orgUnitItemsCollection.OrgUnitItemsChanged += OnOrgUnitItemsChanged;
            _showExecutorListCommand = new DelegateCommand(ShowExecutorList, CanShowExecutors) { Hint = ShowExecutorListCommandHint };
            _removeExecutorCommand = new DelegateCommand<IOrgUnitItemBase>(RemoveExecutor, CanRemoveExecutor);
            // The input entry is recorded among the loaded items too, so its presence never
            // counts as a change.
            CreateNewOrgUnitItem();
            _isDataChanged = false;
            _isExecutorsChanged = false;
            OrgUnitItemAutocompleteStrategy = new NewOrgUnitItemAutocompleteStrategy(_repository, this,
                new OrgUnitItemsAutocompleteProvider(_repository, _dialogService.UiThreadDispatcher),
                allowShowingCurrentPerson, attributeConfiguration);
        }

        #region Properties

        public string AttributeTitle { get; set; }

        public bool AttributeIsObligatory { get; set; }

        public bool AttributeIsInherited { get; set; }

        public virtual bool IsReadonly
        {
            get => _isReadonly;
            set
            {
                _isReadonly = value;
                NotifyOfPropertyChange(nameof(IsReadonly));
                _removeExecutorCommand?.RaiseCanExecuteChanged();
                _showExecutorListCommand?.RaiseCanExecuteChanged();
                DisplayOrgUnitItems.OfType<NewOrgUnitItem>().FirstOrDefault()?.Invalidate();
            }
        }

        /// <summary>
        /// Made on first read and kept; the items of this list carry it as their manager's id.
        /// </summary>
        public Guid Id => _id ?? (_id = Guid.NewGuid()).Value;

        public IRaiseCanExecuteChangedCommand ShowOrgUnitItemsListCommand => _showExecutorListCommand;

        public IRaiseCanExecuteChangedCommand RemoveOrgUnitItemCommand => _removeExecutorCommand;

        public DelegateCommand<int?> ShowUserDetailsCommand => _dialogService.ShowUserDetailsCommand;

        public IAutocompleteStrategy OrgUnitItemAutocompleteStrategy
        {
            get => _orgUnitItemAutocompleteStrategy;
            protected set
            {
                _orgUnitItemAutocompleteStrategy = value;
                NotifyOfPropertyChange(nameof(OrgUnitItemAutocompleteStrategy));
            }
        }

        public string InstantNewOrgUnitItemInputHint
        {
            get => _instantNewOrgUnitItemInputHint;
            set
            {
                _instantNewOrgUnitItemInputHint = value;
                NotifyOfPropertyChange(nameof(NewOrgUnitItemInputHint));
            }
        }

        /// <summary>
        /// The instant hint first, then the configured one, then the default text.
        /// </summary>
        public virtual string NewOrgUnitItemInputHint => InstantNewOrgUnitItemInputHint ?? _attributeConfiguration?.InputHint ?? Resources.OrgUnitsInputHint;

        public virtual string ShowExecutorListCommandHint => Resources.StageExecutorsHint;

        /// <summary>
        /// Lines a row takes: as the attribute is configured, else the configuration's default.
        /// </summary>
        public virtual int ItemLinesCount => _attributeConfiguration?.ItemLinesCount ?? OrgUnitAttributeConfiguration.DefaultItemLinesCount;

        /// <summary>
        /// Width of a row in the view's width steps.
        /// </summary>
        public virtual int ItemWidthPoints => 4;

        public ObservableCollection<IOrgUnitItemBase> DisplayOrgUnitItems => _orgUnitItemsCollection.OrgUnitItems;

        /// <summary>
        /// The chosen positions, without the input entry.
        /// </summary>
        public IEnumerable<OrgUnitItem> OrgUnitItems => _orgUnitItemsCollection.OrgUnitItems.OfType<OrgUnitItem>();

        IEnumerable<IOrgUnitItem> IOrgUnitsListManager.OrgUnitItems => OrgUnitItems;

        public bool IsDataChanged => _isDataChanged || _isExecutorsChanged;

        #endregion

        public event EventHandler ExecutorsCollectionChanged;

        public virtual void Invalidate()
        {
            NotifyOfPropertyChange(nameof(IsReadonly));
            _showExecutorListCommand.RaiseCanExecuteChanged();
            _removeExecutorCommand.RaiseCanExecuteChanged();
        }

        public virtual OrgUnitItemBase AddOrgUnitItem(int positionId, bool fillFromPreviousItem)
        {
            var executorItem = CreateOrgUnitItem(positionId, fillFromPreviousItem);
            _orgUnitItemsCollection.AddOrgUnitItem(executorItem);
            UpdateExecutorsChanged();
            Invalidate();
            return executorItem;
        }

        /// <summary>
        /// Adds a row for each id; with clearExisting the chosen rows go first (the input entry
        /// stays). The change flags are left as they are.
        /// </summary>
        public virtual void LoadOrgUnits(IEnumerable<int> orgUnitsIds, bool clearExisting = false)
        {
            if (clearExisting)
            {
                foreach (var item in OrgUnitItems.ToList())
                    _orgUnitItemsCollection.Remove(item);
            }

            foreach (var orgUnitId in orgUnitsIds)
            {
                var orgUnitItem = CreateOrgUnitItem(orgUnitId, true);
                _orgUnitItemsCollection.AddOrgUnitItem(orgUnitItem);
            }

            Invalidate();
        }

        #region Helpers

        protected virtual void CreateNewOrgUnitItem()
        {
            var newExecutorItem = new NewOrgUnitItem(_repository, _dialogService.UiThreadDispatcher, this, CanAddExecutors);
            _orgUnitItemsCollection.AddOrgUnitItem(newExecutorItem);

            if (_loadedExecutorItems == null)
                _loadedExecutorItems = new List<OrgUnitItemBase> { newExecutorItem };
            else
                _loadedExecutorItems.Add(newExecutorItem);
        }

        /// <summary>
        /// The second argument is for subclasses (whether a new row copies the previous one);
        /// a plain row takes the position only.
        /// </summary>
        protected virtual OrgUnitItem CreateOrgUnitItem(int orgUnitId, bool isDisplayDepartment)
        {
            return new OrgUnitItem(_repository, _dialogService.UiThreadDispatcher, this, orgUnitId);
        }

        /// <summary>
        /// Opens the selector; on OK the rows follow its choice: positions it added get rows,
        /// rows it dropped go, the others stay as they are.
        /// </summary>
        protected virtual void ShowExecutorList()
        {
            var executorSelectorViewModel = CreateExecutorSelectorViewModel();
            bool? result;
            _childDialogOpenOwner?.SetChildDialogOpen(true);
            try
            {
                result = _dialogService.ShowDialog(executorSelectorViewModel);
            }
            finally
            {
                _childDialogOpenOwner?.SetChildDialogOpen(false);
            }

            if (result != true)
                return;

            var oldExecutors = OrgUnitItems.ToList();
            var newExecutorModels = executorSelectorViewModel.Executors.ToList();
            var removedExecutors = oldExecutors.Where(x => newExecutorModels.All(y => !AreItemsEqual(x, y))).ToList();
            var addedExecutors = newExecutorModels.Where(x => oldExecutors.All(y => !AreItemsEqual(y, x))).ToList();

            foreach (var newExecutor in addedExecutors)
            {
                var executorItem = CreateOrgUnitItem(newExecutor.PositionId, true);
                FillExecutorItemFromViewModel(executorItem, newExecutor);
                _orgUnitItemsCollection.AddOrgUnitItem(executorItem);
            }

            foreach (var orgUnitItem in removedExecutors)
                _orgUnitItemsCollection.Remove(orgUnitItem);

            UpdateExecutorsChanged();
            Invalidate();
        }

        protected virtual bool AreItemsEqual(OrgUnitItem left, IOrgUnitItemViewModel right)
        {
            return left.PositionId == right.PositionId;
        }

        protected virtual IOrgUnitSelectorViewModel CreateExecutorSelectorViewModel()
        {
            var orgUnitInfos = OrgUnitItems.Select(x => new OrgUnitItemInfo(x.PositionId));
            return new OrgUnitSelectorViewModel(_context, orgUnitInfos, _attributeConfiguration)
            {
                TitleCore = AttributeTitle
            };
        }

        protected virtual void FillExecutorItemFromViewModel(OrgUnitItemBase item, IOrgUnitItemViewModel taskExecutorViewModel)
        {
        }

        protected virtual bool CanRemoveExecutor(IOrgUnitItemBase item)
        {
            return !IsReadonly;
        }

        private void RemoveExecutor(IOrgUnitItemBase item)
        {
            var itemToRemove = OrgUnitItems.FirstOrDefault(x => Equals(x, item));
            if (itemToRemove == null)
                return;

            _orgUnitItemsCollection.Remove(itemToRemove);
            UpdateExecutorsChanged();
            Invalidate();
        }

        /// <summary>
        /// Without multi-select a position may be added only while none is chosen (the input
        /// entry is the one item).
        /// </summary>
        protected virtual bool CanAddExecutors()
        {
            return !IsReadonly && (_attributeConfiguration?.AllowMultiSelect == true || !OrgUnitItems.Any());
        }

        protected virtual bool CanShowExecutors()
        {
            return !IsReadonly;
        }

        private void UpdateExecutorsChanged()
        {
            _isExecutorsChanged = !_orgUnitItemsCollection.OrgUnitItems.SequenceEqualIgnoreOrder(_loadedExecutorItems);
        }

        private void OnOrgUnitItemsChanged(object sender, EventArgs e)
        {
            DisplayOrgUnitItems.OfType<NewOrgUnitItem>().FirstOrDefault()?.Invalidate();
            ExecutorsCollectionChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
