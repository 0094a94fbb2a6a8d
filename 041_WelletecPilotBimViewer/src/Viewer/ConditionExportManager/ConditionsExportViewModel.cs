/*
 * Drives a dialog that gathers checked condition items from three trees (model-check requirements,
 * collision journals and search sets) and moves them into the main model. Each root item is handed
 * the same CheckedItems dictionary, and that dictionary's change event re-evaluates whether Move
 * can run. Next walks the tabs in a fixed order and is disabled on the last tab. Move builds an
 * export model from the checked objects, minus the three roots, through the export service. It
 * then imports that model into the main model and closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Data;
using Welletec.Pilot.BimViewer.Viewer.ConditionsWizard;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;
using Welletec.Prism.Commands;

namespace Welletec.Pilot.BimViewer.Viewer.ConditionExportManager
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
        /// Keyed by item Id and shared with all three root items; whether it is empty decides if
        /// MoveCommand can run.
        /// </summary>
        public readonly ObservableDictionary<Guid, IExportConditionItem> CheckedItems = new ObservableDictionary<Guid, IExportConditionItem>();



        public ConditionsExportViewModel(IDialogService dialogService, IObjectsRepository repository, IConditionsExportService conditionsExportService, Guid dataObject, Guid mainModelId)
        {
            _mainModelId = mainModelId;
            IJournalsTypeProvider journalsTypeProvider = new JournalsTypeProvider(repository);
            _conditionsExportService = conditionsExportService;

            CancelCommand = new DelegateCommand(Cancel);
            // Move is enabled only while at least one entry is present;
            // CheckedItems_CollectionChanged makes the command re-query this.
            MoveCommand = new DelegateCommand(Move,()=> CheckedItems.Any());
            // Enabled on every tab except the search-set one, and also while no tab is selected,
            // since a null tab gives a null type, which is not SearchSet.
            NextCommand = new DelegateCommand(Next, () => SelectedTab?.Type != ExportTabType.SearchSet);

            // All three roots start checked; each gets the shared CheckedItems dictionary and its
            // own folder key string.
            SearchSetRootItem = new RootExportConditionItem(dataObject, repository, dialogService, journalsTypeProvider, CheckedItems, "bim_searchSetsFolder"){IsChecked = true};
            CollisionsRootItem = new RootExportConditionItem(dataObject, repository, dialogService, journalsTypeProvider, CheckedItems, "bim_modelCheckerJournalsFolder"){IsChecked = true};
            BimModelChecksRootItem = new RootExportConditionItem(dataObject, repository, dialogService, journalsTypeProvider, CheckedItems, "bim_informationModelCheckFolder"){IsChecked = true};


            // Order matters: Next moves by index, so ModelCheck must stay at 0, Collisions at 1
            // and SearchSet at 2.
            Tabs = new List<TabItemViewModel>
            {
                new TabItemViewModel{ Header = Resources.BimModelCheckRequirementsTabTitle.ToUpperInvariant(), Type = ExportTabType.ModelCheck,  Content = new ConditionsTreeView{DataContext = new ConditionsTreeViewModel(BimModelChecksRootItem)}},
                new TabItemViewModel{ Header = Resources.CollisionsTabTitle.ToUpperInvariant(), Type = ExportTabType.Collisions, Content = new ConditionsTreeView{DataContext = new ConditionsTreeViewModel(CollisionsRootItem)}},
                new TabItemViewModel{ Header = Resources.SearchSets.ToUpperInvariant(), Type = ExportTabType.SearchSet, Content = new ConditionsTreeView{DataContext = new ConditionsTreeViewModel(SearchSetRootItem)}},
            };

            // From here on, every change to CheckedItems re-evaluates MoveCommand.
            CheckedItems.CollectionChanged += CheckedItems_CollectionChanged;
        }

        private void Next()
        {
            // Only the first two tab types have a case; on SearchSet nothing happens, which
            // matches NextCommand's guard.
            switch (SelectedTab.Type)
            {
                case ExportTabType.ModelCheck:
                    SelectedTab = Tabs[1];
                    break;
                case ExportTabType.Collisions:
                    SelectedTab = Tabs[2];
                    break;
            }
        }

        private void Cancel()
        {
            CloseView(false);
        }

        /// <summary>
        /// The dialog closes only after the awaited import completes; any failure is rethrown as a
        /// PilotException that keeps the original message.
        /// </summary>
        private async void Move()
        {
            try
            {
                var exportModel = GetExportModel();
                await _conditionsExportService.ImportModelAsync(exportModel, _mainModelId);
                // Reuses Cancel so that the view is closed with false.
                Cancel();
            }
            catch (Exception e)
            {
                throw new PilotException(e.Message, "Moving check conditions");
            }
        }

        private ExportConditionsModel GetExportModel()
        {
            var items = GetAllCheckedDataObjects();
            // The root Ids are passed in the order model checks, search sets, collisions.
            return _conditionsExportService.ExportModel(items, BimModelChecksRootItem.Id, SearchSetRootItem.Id, CollisionsRootItem.Id);

        }

        /// <summary>
        /// Copies CheckedItems so that removing the three root Ids leaves the shared dictionary
        /// intact, and drops entries with null values. For example, three checked roots plus two
        /// checked children yield two Source objects.
        /// </summary>
        private List<IDataObject> GetAllCheckedDataObjects()
        {
            var dict = new Dictionary<Guid, IExportConditionItem>(CheckedItems);
            dict.Remove(SearchSetRootItem.Id);
            dict.Remove(BimModelChecksRootItem.Id);
            dict.Remove(CollisionsRootItem.Id);

            return dict.Where(x => x.Value != null).Select(x => x.Value.Source).ToList();
        }

        public ExportConditionItem SearchSetRootItem
        {
            get => _searchSetRootItem;
            set
            {
                // Reference comparison; assigning the same item raises no PropertyChanged.
                if (value == _searchSetRootItem)
                    return;
                _searchSetRootItem = value;
                NotifyOfPropertyChange(nameof(SearchSetRootItem));
            }
        }

        public ExportConditionItem CollisionsRootItem
        {
            get => _collisionsRootItem;
            set
            {
                if (value == _collisionsRootItem)
                    return;
                _collisionsRootItem = value;
                NotifyOfPropertyChange(nameof(CollisionsRootItem));
            }
        }

        public ExportConditionItem BimModelChecksRootItem
        {
            get => _bimModelChecksRootItem;
            set
            {
                if (value == _bimModelChecksRootItem)
                    return;
                _bimModelChecksRootItem = value;
                NotifyOfPropertyChange(nameof(BimModelChecksRootItem));
            }
        }

        public TabItemViewModel SelectedTab
        {
            get => _selectedTab;
            set
            {
                if (Equals(value, _selectedTab))
                    return;
                _selectedTab = value;
                NotifyOfPropertyChange(nameof(SelectedTab));
                // Whether Next can run depends on the tab type, so it is re-queried on every tab
                // change.
                NextCommand?.RaiseCanExecuteChanged();
            }
        }

        public List<TabItemViewModel> Tabs { get; }

        private void CheckedItems_CollectionChanged(object sender, DictionaryChangedEventArgs<Guid, IExportConditionItem> e)
        {
            MoveCommand.RaiseCanExecuteChanged();
        }
    }
}
