/*
 * Manages the org-unit entries of one object card attribute: one input entry for typing new
 * positions, plus one OrgUnitItem for each selected position id. Entries come in through
 * LoadOrgUnits, through AddOrgUnitItem from autocomplete, or through the selector dialog in
 * ShowExecutorList. They leave through RemoveOrgUnitItemCommand or the dialog. Every change goes
 * through the IOrgUnitItemsCollection, whose change event refreshes the input entry and is
 * forwarded as ExecutorsCollectionChanged. The add and remove paths compare the result with
 * _loadedExecutorItems to set _isExecutorsChanged, then call Invalidate so command availability
 * follows IsReadonly.
 */
using Welletec.Pilot.Client.Controls.ObjectCard.OrgUnits;
using Welletec.Pilot.Client.Controls.ObjectCard.OrgUnits.NewOrgUnit;
using Welletec.Pilot.Client.Dialogs.PositionsSelector.OrgUnitItem;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Theme.Controls.SearchBox.SearchEditStrategy;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Welletec.Pilot.Client.Controls.ObjectCard.OrgUnits
{
    public class OrgUnitsListViewModel : PropertyChangedBase, IOrgUnitsListManager
    {
        #region Fields

        /// <summary>
        /// Filled on the first read of Id and kept for the lifetime of the instance.
        /// </summary>
        protected Guid? _id = null;

        protected readonly IProjectionsRepository _repository;

        protected readonly IObjectCardViewModelContext _objectCardViewModelContext;

        protected readonly IObjectCardDialogService _dialogService;

        protected readonly IContextWrapper _context;

        protected readonly OrgUnitAttributeConfiguration _attributeConfiguration;

        protected readonly IConnectionListener _connectionListener;

        protected readonly IOrgUnitItemsCollection _orgUnitItemsCollection;

        /// <summary>
        /// Baseline for the changed check; in this class only input entries created by
        /// CreateNewOrgUnitItem are put into it.
        /// </summary>
        protected List<OrgUnitItemBase> _loadedExecutorItems;

        private readonly DelegateCommand _showExecutorListCommand;

        private readonly DelegateCommand<int?> _removeExecutorCommand;

        /// <summary>
        /// Only reset in this class; subclasses can set it, and IsDataChanged reports it together
        /// with _isExecutorsChanged.
        /// </summary>
        protected bool _isDataChanged;

        protected bool _isExecutorsChanged;

        private bool _isReadonly;

        private string _instantNewOrgUnitItemInputHint;

        #endregion

        #region Constructors

        public OrgUnitsListViewModel(IOrgUnitItemsCollection orgUnitItemsCollection,
            IObjectCardViewModelContext objectCardViewModelContext,
            bool allowShowingCurrentPerson,
            OrgUnitAttributeConfiguration attributeConfiguration)
        {
            // A null context throws at once; the repository, dialog service, context and
            // connection listener below are all taken from it.
            _objectCardViewModelContext = objectCardViewModelContext ?? throw new ArgumentNullException(nameof(objectCardViewModelContext));
            _repository = _objectCardViewModelContext.Context.GetRepository();
            _dialogService = _objectCardViewModelContext.DialogService;
            _context = _objectCardViewModelContext.Context;
            _attributeConfiguration = attributeConfiguration;
            _connectionListener = _context.GetConnectionListener(_dialogService.UiThreadDispatcher);
            // When no collection is supplied, this instance creates and owns a new
            // OrgUnitItemsCollection. The handler is attached before any entry is added.
            _orgUnitItemsCollection = orgUnitItemsCollection ?? new OrgUnitItemsCollection();
            _orgUnitItemsCollection.OrgUnitItemsChanged += OnOrgUnitItemsChanged;
            // ShowExecutorListCommandHint is virtual and is read here, so a subclass override runs
            // before the subclass constructor body.
            _showExecutorListCommand = new DelegateCommand(ShowExecutorList, CanShowExecutors) { Hint = ShowExecutorListCommandHint };
            _removeExecutorCommand = new DelegateCommand<int?>(RemoveExecutor, CanRemoveExecutor);
            // Adds the input entry and records it as the baseline; both changed flags are then
            // cleared.
            CreateNewOrgUnitItem();
            _isDataChanged = false;
            _isExecutorsChanged = false;
            // Created last, with this instance passed in as its manager.
            OrgUnitItemAutocompleteStrategy = new NewOrgUnitItemAutocompleteStrategy(_repository, this, allowShowingCurrentPerson);
        }

        #endregion

        #region Properties

        public string AttributeTitle { get; set; }

        public bool AttributeIsObligatory { get; set; }

        public virtual bool IsReadonly
        {
            get => _isReadonly;
            set
            {
                _isReadonly = value;
                NotifyOfPropertyChange(nameof(IsReadonly));
                // Refreshing both commands makes CanRemoveExecutor and CanShowExecutors read the
                // new flag.
                _removeExecutorCommand?.RaiseCanExecuteChanged();
                _showExecutorListCommand?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// The first read creates a new Guid and stores it, so every later read returns the same
        /// value.
        /// </summary>
        public Guid Id => _id ?? (_id = Guid.NewGuid()).Value;

        public IRaiseCanExecuteChangedCommand ShowOrgUnitItemsListCommand => _showExecutorListCommand;

        public IRaiseCanExecuteChangedCommand RemoveOrgUnitItemCommand => _removeExecutorCommand;

        public IAutocompleteStrategy OrgUnitItemAutocompleteStrategy { get; }

        public string InstantNewOrgUnitItemInputHint
        {
            get => _instantNewOrgUnitItemInputHint;
            set
            {
                _instantNewOrgUnitItemInputHint = value;
                // Notifies NewOrgUnitItemInputHint, the value that bindings read, not this
                // property.
                NotifyOfPropertyChange(nameof(NewOrgUnitItemInputHint));
            }
        }

        /// <summary>
        /// Fallback order: instant hint, then the configured InputHint, then the localized default.
        /// With no instant hint and a configured hint, the configured hint is shown.
        /// </summary>
        public virtual string NewOrgUnitItemInputHint => InstantNewOrgUnitItemInputHint ?? _attributeConfiguration?.InputHint ?? LocalizationResources.OrgUnitsInputHint;

        /// <summary>
        /// Every entry, the input entry included, as bound for display.
        /// </summary>
        public ObservableCollection<OrgUnitItemBase> DisplayOrgUnitItems => _orgUnitItemsCollection.OrgUnitItems;

        /// <summary>
        /// Only OrgUnitItem instances; removal, the dialog diff and the selector's initial ids all
        /// work on this view.
        /// </summary>
        public IEnumerable<OrgUnitItem> OrgUnitItems => _orgUnitItemsCollection.OrgUnitItems.OfType<OrgUnitItem>();

        public virtual string ShowExecutorListCommandHint => LocalizationResources.StageExecutorsHint;

        public bool IsDataChanged => _isDataChanged || _isExecutorsChanged;

        #endregion

        #region Events

        public event EventHandler ExecutorsCollectionChanged;

        #endregion

        /// <summary>
        /// Re-raises IsReadonly and both commands' CanExecute, so bound controls refresh even when
        /// the flag has not changed.
        /// </summary>
        public virtual void Invalidate()
        {
            NotifyOfPropertyChange(nameof(IsReadonly));
            _showExecutorListCommand.RaiseCanExecuteChanged();
            _removeExecutorCommand.RaiseCanExecuteChanged();
        }

        #region Helpers

        protected virtual void CreateNewOrgUnitItem()
        {
            // CanAddExecutors is passed as a delegate, so the entry can check it again each time
            // it is invalidated.
            var newExecutorItem = new NewOrgUnitItem(_repository, this, CanAddExecutors);
            _orgUnitItemsCollection.AddOrgUnitItem(newExecutorItem);

            // The baseline list is created on the first call and extended on later calls.
            if (_loadedExecutorItems == null)
            {
                _loadedExecutorItems = new List<OrgUnitItemBase> { newExecutorItem };
            }
            else
            {
                _loadedExecutorItems.Add(newExecutorItem);
            }
        }

        protected virtual OrgUnitItem CreateOrgUnitItem(int orgUnitId, bool fillFromPreviousItem)
        {
            // fillFromPreviousItem is not used here and is left for overrides.
            return new OrgUnitItem(_repository, this, orgUnitId);
        }

        protected virtual void ShowExecutorList()
        {
            var executorSelectorViewModel = CreateExecutorSelectorViewModel();
            var result = _dialogService.ShowDialog(executorSelectorViewModel);

            // Both false and null leave the list untouched.
            if (result != true)
            {
                return;
            }

            var oldExecutors = OrgUnitItems.ToList();
            var newExecutorModels = executorSelectorViewModel.Executors.ToList();
            // Diffs by AreItemsEqual on position id: old {1, 2} and dialog {2, 3} add 3 and remove
            // 1, while the existing item for 2 stays as it is. Both queries run lazily over the
            // ToList snapshots, so the loops below cannot change their results.
            var removedExecutors = oldExecutors.Where(x => newExecutorModels.All(y => !AreItemsEqual(x, y)));
            var addedExecutors = newExecutorModels.Where(x => oldExecutors.All(y => !AreItemsEqual(y, x)));

            foreach (var newExecutor in addedExecutors)
            {
                var executorItem = CreateOrgUnitItem(newExecutor.PositionId, true);
                // Empty in this class; overrides can copy extra dialog data into the new item
                // before it is added.
                FillExecutorItemFromViewModel(executorItem, newExecutor);
                _orgUnitItemsCollection.AddOrgUnitItem(executorItem);
            }

            foreach (var orgUnitItem in removedExecutors)
            {
                _orgUnitItemsCollection.Remove(orgUnitItem);
            }

            // Compares the whole collection, input entry included, with the baseline through
            // SequenceEqualIgnoreOrder.
            _isExecutorsChanged = !_orgUnitItemsCollection.OrgUnitItems.SequenceEqualIgnoreOrder(_loadedExecutorItems);
            Invalidate();
        }

        protected virtual bool AreItemsEqual(OrgUnitItem left, OrgUnitItemViewModel right)
        {
            return left.PositionId == right.PositionId;
        }

        protected virtual OrgUnitSelectorViewModel CreateExecutorSelectorViewModel()
        {
            // Preselects the dialog with the current position ids, and the attribute title becomes
            // the dialog title.
            var orgUnitInfos = OrgUnitItems.Select(x => new OrgUnitItemInfo(x.PositionId));
            return new OrgUnitSelectorViewModel(_context, orgUnitInfos, _attributeConfiguration)
            {
                TitleCore = AttributeTitle
            };
        }

        protected virtual void FillExecutorItemFromViewModel(OrgUnitItemBase item, OrgUnitItemViewModel taskExecutorViewModel)
        {
        }

        /// <summary>
        /// Called through IOrgUnitsListManager. It creates and adds one item, updates the changed
        /// flag, refreshes command state and returns the new item.
        /// </summary>
        public virtual OrgUnitItemBase AddOrgUnitItem(int positionId, bool fillFromPreviousItem)
        {
            var executorItem = CreateOrgUnitItem(positionId, fillFromPreviousItem);
            _orgUnitItemsCollection.AddOrgUnitItem(executorItem);
            _isExecutorsChanged = !_orgUnitItemsCollection.OrgUnitItems.SequenceEqualIgnoreOrder(_loadedExecutorItems);
            Invalidate();
            return executorItem;
        }

        protected virtual bool CanRemoveExecutor(int? positionId)
        {
            return !IsReadonly;
        }

        private void RemoveExecutor(int? positionId)
        {
            // A null positionId matches nothing and returns early; when several items share the
            // id, only the first is removed.
            var itemToRemove = OrgUnitItems.FirstOrDefault(x => x.PositionId == positionId);

            if (itemToRemove == null)
            {
                return;
            }

            _orgUnitItemsCollection.Remove(itemToRemove);
            _isExecutorsChanged = !_orgUnitItemsCollection.OrgUnitItems.SequenceEqualIgnoreOrder(_loadedExecutorItems);
            Invalidate();
        }

        protected virtual bool CanAddExecutors()
        {
            // With single selection, the cap of 2 counts the input entry: that entry alone gives
            // Count 1, so adding is allowed, and after one position is added Count is 2, so adding
            // stops. A missing configuration counts as single selection.
            return !IsReadonly && (_attributeConfiguration?.AllowMultiSelect == true || _orgUnitItemsCollection.Count < 2);
        }

        protected virtual bool CanShowExecutors()
        {
            return !IsReadonly;
        }

        private void OnOrgUnitItemsChanged(object sender, EventArgs e)
        {
            // Lets the input entry re-check its state, such as CanAddExecutors, before subscribers
            // are told of the change with null event args.
            DisplayOrgUnitItems.OfType<NewOrgUnitItem>().FirstOrDefault()?.Invalidate();
            ExecutorsCollectionChanged?.Invoke(this, null);
        }

        public virtual void LoadOrgUnits(IEnumerable<int> orgUnitsIds, bool clearExisting = false)
        {
            // True removes every entry, the input entry included; false appends to the entries
            // already there.
            if (clearExisting)
            {
                _orgUnitItemsCollection.Clear();
            }

            // Each id gets a new item, duplicate ids included. Neither the baseline nor
            // _isExecutorsChanged is touched, so the flag keeps its previous value.
            foreach (var orgUnitId in orgUnitsIds)
            {
                var orgUnitItem = CreateOrgUnitItem(orgUnitId, true);
                _orgUnitItemsCollection.AddOrgUnitItem(orgUnitItem);
            }

            Invalidate();
        }

        #endregion Helpers
    }
}
