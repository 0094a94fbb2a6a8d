/*
 * Drives a wizard that picks conditions from three folder trees and moves them into the main
 * model. A single _checkedItems dictionary is handed to all three root items and to the
 * dependency-checking manager, so every holder works on the same instance. Each root feeds a
 * ConditionsTreeViewModel shown on its own tab. Next walks the tabs in order, and Move gathers the
 * checked entries, has the export service build a model from them and imports it under
 * _mainModelId. Every change to the dictionary re-evaluates whether Move is allowed.
 */
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Data;
using Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.Data;
using Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.Service;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;
using Welletec.Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.View
{
    public class ConditionsExportViewModel : PropertyChangedBase
    {
        private readonly Guid _mainModelId;
        private ExportConditionItem _searchSetRootItem;
        private ExportConditionItem _collisionsRootItem;
        private ExportConditionItem _bimModelChecksRootItem;
        private readonly IConditionsExportService _conditionsExportService;
        private TabItemViewModel _selectedTab;

        public ICommand CancelCommand { get; }
        public DelegateCommand MoveCommand { get; }
        public DelegateCommand NextCommand { get; }
        /// <summary>
        /// Keyed by Guid and shared with the roots and the dependency manager, so a check made in
        /// any tree lands in this one dictionary.
        /// </summary>
        private readonly ObservableDictionary<Guid, IExportConditionItem> _checkedItems = new ObservableDictionary<Guid, IExportConditionItem>();

        public ConditionsExportViewModel(IDialogService dialogService, IObjectsRepository repository, IConditionsExportService conditionsExportService, Guid dataObject, Guid mainModelId)
        {
            // Built first because each root constructor below takes it.
            IConditionDependenciesCheckingManager conditionDependenciesCheckingManager = new ConditionDependenciesCheckingManager(_checkedItems);
            _mainModelId = mainModelId;
            IJournalsTypeProvider journalsTypeProvider = new JournalsTypeProvider(repository);
            _conditionsExportService = conditionsExportService;
            CancelCommand = new DelegateCommand(Cancel);
            // Move is enabled only while at least one entry is checked; the CollectionChanged
            // handler attached at the end of the constructor keeps this current.
            MoveCommand = new DelegateCommand(Move, () => _checkedItems.Any());
            // Next is disabled on the SearchSet tab, which is the last entry in Tabs; the
            // SelectedTab setter re-queries this predicate.
            NextCommand = new DelegateCommand(Next, () => SelectedTab?.Type != ExportTabType.SearchSet);
            // All three roots get the same dataObject, repository, dialog service, journals
            // provider and shared dictionary, differ only in the folder key string, and start
            // checked.
            SearchSetRootItem = new RootExportConditionItem(dataObject,repository, dialogService, journalsTypeProvider, _checkedItems, "bim_searchSetsFolder", conditionDependenciesCheckingManager){IsChecked = true};
            CollisionsRootItem = new RootExportConditionItem(dataObject,repository, dialogService, journalsTypeProvider, _checkedItems, "bim_modelCheckerJournalsFolder", conditionDependenciesCheckingManager){IsChecked = true};
            BimModelChecksRootItem = new RootExportConditionItem(dataObject,repository, dialogService, journalsTypeProvider, _checkedItems, "bim_informationModelCheckFolder", conditionDependenciesCheckingManager){IsChecked = true};

            // Order matters because Next moves by index: ModelCheck must stay at 0, Collisions at
            // 1 and SearchSet at 2.
            Tabs = new List<TabItemViewModel>
            {
                new TabItemViewModel() { Header = Resources.BimModelCheckRequirementsTabTitle.ToUpperInvariant(), Type = ExportTabType.ModelCheck, Content = new ConditionsTreeView{ DataContext = new ConditionsTreeViewModel(BimModelChecksRootItem)} },
                new TabItemViewModel() { Header = Resources.CollisionsTabTitle.ToUpperInvariant(), Type = ExportTabType.Collisions, Content = new ConditionsTreeView{ DataContext = new ConditionsTreeViewModel(CollisionsRootItem) } },
                new TabItemViewModel() { Header = Resources.SearchSets.ToUpperInvariant(), Type = ExportTabType.SearchSet, Content = new ConditionsTreeView{ DataContext = new ConditionsTreeViewModel(SearchSetRootItem) } },
            };
            // Attached after the roots are created, so any dictionary changes made while building
            // them raise no CanExecuteChanged for Move.
            _checkedItems.CollectionChanged += CheckedItems_CollectionChanged;
        }

        /// <summary>
        /// Advances one tab by index: ModelCheck goes to Tabs[1] and Collisions to Tabs[2]; any
        /// other type leaves the selection unchanged.
        /// </summary>
        private void Next()
        {
            switch (SelectedTab.Type)
            {
                case ExportTabType.ModelCheck:
                    SelectedTab = Tabs[1];
                    break;
                case ExportTabType.Collisions: SelectedTab = Tabs[2];
                    break;
            }
        }

        private void Cancel()
        {
            CloseView(false);
        }

        /// <summary>
        /// Builds the export model, awaits the import into the main model, then closes through
        /// Cancel; any failure is rethrown as a PilotException carrying the original message and
        /// the operation caption.
        /// </summary>
        private async void Move()
        {
            try
            {
                var exportConditionsModel = GetExportModel();
                await _conditionsExportService.ImportModelAsync(exportConditionsModel, _mainModelId);
                // Reached only when the import finished without throwing.
                Cancel();
            }
            catch (Exception e)
            {
                throw new PilotException(e.Message, "Moving check conditions"); 
            }
        }

        /// <summary>
        /// Hands the service the checked data objects plus the Ids of the model-check, search-set
        /// and collision roots, in that order.
        /// </summary>
        private ExportConditionsModel GetExportModel()
        {
            var dataObjects = GetAllCheckedDataObjects();
            return _conditionsExportService.ExportModel(dataObjects, BimModelChecksRootItem.Id, SearchSetRootItem.Id, CollisionsRootItem.Id);
        }

        private List<IDataObject> GetAllCheckedDataObjects()
        {
            // Works on a copy so the removals below leave the shared _checkedItems untouched;
            // removing a root Id that isn't present is a no-op.
            var allCheckedObjects = new Dictionary<Guid, IExportConditionItem>(_checkedItems);
            allCheckedObjects.Remove(SearchSetRootItem.Id);
            allCheckedObjects.Remove(BimModelChecksRootItem.Id);
            allCheckedObjects.Remove(CollisionsRootItem.Id);
            // Entries with a null value are skipped, so three checked leaves plus two checked
            // roots yield three Source objects.
            return allCheckedObjects.Where(x => x.Value!=null).Select(x => x.Value.Source).ToList();
        }

        public ExportConditionItem SearchSetRootItem
        {
            get => _searchSetRootItem;
            set
            {
                // Skips the change notification when the same item is assigned again; the other
                // two root setters follow the same pattern.
                if (value == _searchSetRootItem) return;
                _searchSetRootItem = value;
                NotifyOfPropertyChange(nameof(SearchSetRootItem));
            }
        }

        public ExportConditionItem CollisionsRootItem
        {
            get => _collisionsRootItem;
            set
            {
                if (value == _collisionsRootItem) return;
                _collisionsRootItem = value;
                NotifyOfPropertyChange(nameof(CollisionsRootItem));
            }
        }

        public ExportConditionItem BimModelChecksRootItem
        {
            get => _bimModelChecksRootItem;
            set
            {
                if (value == _bimModelChecksRootItem) return;
                _bimModelChecksRootItem = value;
                NotifyOfPropertyChange(nameof(BimModelChecksRootItem));
            }
        }

        public TabItemViewModel SelectedTab
        {
            get => _selectedTab;
            set
            {
                if (Equals(value, _selectedTab)) return;
                _selectedTab = value;
                NotifyOfPropertyChange(nameof(SelectedTab));
                // Next's availability depends on the selected tab's type, so it is re-queried on
                // every change; the null-conditional covers any call made while NextCommand is
                // still unset.
                NextCommand?.RaiseCanExecuteChanged();
            }
        }

        public List<TabItemViewModel> Tabs { get; }

        /// <summary>
        /// Exposes the shared dictionary instance itself, not a copy.
        /// </summary>
        internal ObservableDictionary<Guid,IExportConditionItem> CheckedItems => _checkedItems;

        /// <summary>
        /// Runs on each dictionary change, so the Move button's enabled state follows whether
        /// anything is checked.
        /// </summary>
        private void CheckedItems_CollectionChanged(object sender, DictionaryChangedEventArgs<Guid, IExportConditionItem> e)
        {
            MoveCommand.RaiseCanExecuteChanged();
        }
    }
}
