/*
 * Drives the search sets browser in the sidebar, which lists stored search sets and folders and
 * moves their content between the store and the search panel. Saving reads the panel's current
 * state and serializes the search request, collision journal references and search set references
 * to JSON strings for the search items service. Opening does the reverse and hands a
 * SearchSetStateEx to the panel. The run and rewrite commands are created before the toolbar that
 * binds them. Each selection change re-sends the selection to the run button and re-queries the
 * commands.
 */
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.Bim.SDK.ModelTab.SidebarTab;
using Welletec.Pilot.Bim.Search.SDK;
using Welletec.Pilot.Bim.Search.SDK.Serialization;
using Welletec.Pilot.BimViewer.Controls.Themes;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Controls.Tools.ContextMenu;
using Welletec.Pilot.BimViewer.Controls.ToolbarItems;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Viewer.BrowserControl;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.SDK;
using Welletec.Prism.Commands;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.BimUtils.BimSearchService;
using Welletec.Pilot.BimUtils.CollisionDetector.CollisionSearchService;

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchSetsTab
{
    public class SearchSetsSideBarViewModel : BrowserSideBarViewModel, ISearchSetTabNavigationService, ISearchSetsBrowserCommandSource
    {
        /// <summary>
        /// Performs the stored-item operations used here: create, rewrite, delete, rename and
        /// rights checks.
        /// </summary>
        private readonly ISearchItemsService _searchItemsService;
        /// <summary>
        /// Shared with the search panel; its current state is read on save and replaced on open.
        /// </summary>
        private readonly SearchPanelViewModel _searchPanelViewModel;
        private readonly ISearchSetSerializer _searchSetSerializer;

        private ToolbarButtonItem _runSearchSetToolbarButtonItem;
        private ToolbarButtonItem _rewriteSearchRequestToolbarButtonItem;
        private DelegateCommand<IBrowserItem[]> _runSearchSetCommand;
        private DelegateCommand _rewriteSearchRequestCommand;

        public SearchSetsSideBarViewModel(
            IObjectsRepository repository,
            IObjectModifier modifier,
            IDialogService dialogService,
            IUpdateDataService updateDataService,
            Uri connectionString,
            ISearchItemsService searchItemsService,
            SearchPanelViewModel searchPanelViewModel,
            IFileProvider fileProvider)
            : base(repository, dialogService, modifier, updateDataService, connectionString, "SearchSetsSideBarViewModel", SidebarTabIds.SearchSetsTab, fileProvider)
        {
            _searchItemsService = searchItemsService;
            _searchSetSerializer = new SearchSetSerializer();
            _searchPanelViewModel = searchPanelViewModel;
            // These base-class fields tell the browser which object types are folders and which
            // are search set items. CanRewriteSearchSet compares against _itemType.
            _folderType = repository.GetType("bim_searchSetsFolder");
            _itemType = repository.GetType("bim_searchSet");

            // Commands must exist first, because InitToolbar attaches them to the buttons.
            InitCommands();
            InitToolbar();
        }

        public System.Windows.Input.ICommand RunSearchSetCommand => _runSearchSetCommand;
        public System.Windows.Input.ICommand RewriteSearchRequestCommand => _rewriteSearchRequestCommand;

        private void InitToolbar()
        {
            ToolbarItems.Clear();

            // Buttons appear in call order: sort and create, then run and rewrite, copy link, copy
            // and paste, sharing and delete, with separators between groups.
            IToolbarBuilder builder = new ToolbarBuilder(ToolbarItems);
            InitSortToolbar(ref builder);
            InitCreateToolbar(ref builder);
            builder.AddSeparator();
            _runSearchSetToolbarButtonItem = (ToolbarButtonItem)builder.AddButtonItem("tbiRunSearchSet");
            // The run button gets its parameter later, in OnSelectedItemChanged.
            _runSearchSetToolbarButtonItem.WithCommand(_runSearchSetCommand)
                .WithShowCaption(false);
            _rewriteSearchRequestToolbarButtonItem = (ToolbarButtonItem)builder.AddButtonItem("tbiRewriteSearchRequest");
            _rewriteSearchRequestToolbarButtonItem.WithCommand(_rewriteSearchRequestCommand)
                .WithShowCaption(false);
            InitCopyLinkToolbar(ref builder);
            builder.AddSeparator();
            InitCopyPastToolbar(ref builder);
            builder.AddSeparator();
            InitSharingToolbar(ref builder);
            InitDeleteToolbar(ref builder);
        }

        private bool CanRunSearchSets(IBrowserItem[] items)
        {
            // True when at least one selected item is a search set; a selection of only folders,
            // or a null array, gives false.
            return items?.Any(item => item.Source?.Type.Name == "bim_searchSet") == true;
        }

        private void RewriteSearchSet()
        {
            // Rewriting needs a selected stored item with an id.
            if (SelectedItem == null || !SelectedItem.Id.HasValue)
                return;

            var state = _searchPanelViewModel.GetCurrentSearchSetState();
            var searchRequest = _searchSetSerializer.SerializeToJson(state.SearchSetState);
            // Empty lists are stored as an empty string rather than as JSON, the same encoding
            // CreateNewItemCore uses.
            var collisionsSelectionRequest = state.CollisionJournalReferencesState.Any()
                ? JsonConvert.SerializeObject(state.CollisionJournalReferencesState)
                : string.Empty;
            var searchSetReferences = state.SearchSetReferencesState.Any()
                ? JsonConvert.SerializeObject(state.SearchSetReferencesState)
                : string.Empty;

            _searchItemsService.RewriteSearchSet(SelectedItem.Id.Value, searchRequest, collisionsSelectionRequest, searchSetReferences);

            // After saving, the panel is reopened with the stored id so it stays bound to the
            // rewritten item.
            _searchPanelViewModel.OpenSearchSet(new SearchSetStateEx(SelectedItem.Id.Value, state.SearchSetState, state.CollisionJournalReferencesState, state.SearchSetReferencesState));
        }

        private bool CanRewriteSearchSet()
        {
            // Requires a selected item of the search set type and edit rights on it.
            return !IsNoDataItemSelected
                   && SelectedItem.Source.Type.Name == _itemType.Name
                   && _searchItemsService.HasRightsToEditSearchItem(SelectedItem.Source.Id);
        }

        public async void NavigateToSearchItem(Guid id, bool select)
        {
            // The panel state is read from SelectedItem, so this relies on the navigation having
            // selected the item with this id.
            await NavigateToItem(id);
            if (select)
            {
                var state = SearchItemsService.GetSearchSetStateFromDataObj(SelectedItem.Source);
                _searchPanelViewModel.OpenSearchSet(state);
            }
        }

        public void PreviewSearchSet(string searchRequest, string selectionRequests, string searchSetReferences)
        {
            var searchSetState = _searchSetSerializer.DeserializeFromJson(searchRequest);
            var collisionStates = SearchSetsUtils.DeserializeCollisionJournals(selectionRequests);
            var searchSetReferenceStates = SearchSetsUtils.DeserializeSearchSetReferences(searchSetReferences);

            // The state is opened with Guid.Empty as its id, whereas the save paths pass the
            // stored id, and no search is started.
            _searchPanelViewModel.OpenSearchSet(new SearchSetStateEx(
                Guid.Empty,
                searchSetState,
                collisionStates,
                searchSetReferenceStates));
        }

        public override System.Windows.Media.ImageSource CreateMenuIcon => Icons.Instance.CreateSearchItemToolbarIcon;

        public override bool SupportsCrossProjectCopy => true;

        public override List<string> GetSortingProperties()
        {
            // These are the property names the browser offers for sorting.
            return new List<string>
            {
                "Date",
                "Name",
                "UserName"
            };
        }

        protected override void OnRootDirectoryInitialized()
        {
            // Hands the root folder to the search service once the base class has set it.
            _searchItemsService.SetRootSearchSetFolder(_rootDirectory);
        }

        public override void OnSelectedItemChanged()
        {
            base.OnSelectedItemChanged();

            // The selection is copied to an array here because the run button keeps the parameter
            // it was given until the next selection change.
            _runSearchSetToolbarButtonItem.WithCommandParameter(SelectedItems.ToArray());

            // Re-queries CanExecute so the buttons enable or disable for the new selection.
            InvalidateCommands();
        }

        public override void InvalidateCommands()
        {
            base.InvalidateCommands();
            // Besides the base commands, the run and rewrite commands also re-query their
            // CanExecute.
            _runSearchSetCommand.RaiseCanExecuteChanged();
            _rewriteSearchRequestCommand.RaiseCanExecuteChanged();
        }

        protected override void InitCommands()
        {
            base.InitCommands();
            // Run takes the selected items as its parameter, while rewrite acts on SelectedItem
            // alone.
            _runSearchSetCommand = new DelegateCommand<IBrowserItem[]>(NavigateToSelectedItems, CanRunSearchSets)
            {
                Caption = Resources.RunSearchSet,
                Icon = Icons.Instance.RunSearchSetIcon
            };

            _rewriteSearchRequestCommand = new DelegateCommand(RewriteSearchSet, CanRewriteSearchSet)
            {
                Caption = Resources.RewriteSearchRequest,
                Icon = Icons.Instance.RewriteSearchSetIcon
            };
        }

        public override void InitContextMenu(IContextMenuBuilder contextMenu)
        {
            // Run is offered for any non-empty selection, and its CanExecute still rejects
            // selections made only of folders.
            if (SelectedItems.Any())
                contextMenu.AddItem("tbiRunSearchSet")
                    .WithCommand(_runSearchSetCommand)
                    .WithCommandParameter(SelectedItems.ToArray());

            // Rewrite is offered only for exactly one selected BrowserItem, followed by a
            // separator before the base menu items.
            if (SelectedItems.Count() == 1 && SelectedItem is BrowserItem)
            {
                contextMenu.AddItem("tbiRewriteSearchRequest").WithCommand(_rewriteSearchRequestCommand);
                contextMenu.AddSeparator();
            }

            // The base entries are appended after the search set entries.
            base.InitContextMenu(contextMenu);
        }

        protected override (Guid, bool) CreateNewItemCore()
        {
            // Serializes the panel state the same way RewriteSearchSet does, but creates a new
            // item in the current folder.
            var state = _searchPanelViewModel.GetCurrentSearchSetState();
            var searchRequest = _searchSetSerializer.SerializeToJson(state.SearchSetState);
            var collisionsSelectionRequest = state.CollisionJournalReferencesState.Any()
                ? JsonConvert.SerializeObject(state.CollisionJournalReferencesState)
                : string.Empty;
            var searchSetReferences = state.SearchSetReferencesState.Any()
                ? JsonConvert.SerializeObject(state.SearchSetReferencesState)
                : string.Empty;

            var id = _searchItemsService.CreateSearchSet(_currentDirectory.Id, searchRequest, collisionsSelectionRequest, searchSetReferences);

            // The panel is reopened with the new id so it refers to the stored item.
            _searchPanelViewModel.OpenSearchSet(new SearchSetStateEx(id, state.SearchSetState, state.CollisionJournalReferencesState, state.SearchSetReferencesState));

            return (id, true);
        }

        protected override (Guid, bool) CreateNewFolderCore()
        {
            var id = _searchItemsService.CreateSearchSetFolder(_currentDirectory.Id);

            return (id, true);
        }

        protected override bool CanCreateItem()
        {
            // Creation needs an open directory and the right to add children to it.
            return _currentDirectory != null && _searchItemsService.HasRightsToCreateChild(_currentDirectory.Id);
        }

        protected override void DeleteItem()
        {
            if (SelectedItems.Count() == 0)
                return;

            // A name longer than 40 characters is cut; for example, a 50-character name shows its
            // first 40 characters plus "...". An empty name is replaced by the user name and the
            // date in short date and time form.
            var displayName = !string.IsNullOrEmpty(SelectedItem.Name)
                ? (SelectedItem.Name.Length > 40
                    ? SelectedItem.Name.Substring(0, 40) + "..."
                    : SelectedItem.Name)
                : $"{SelectedItem.UserName} - {SelectedItem.Date:g}";

            // Line breaks become spaces so the name reads as one line inside the question.
            displayName = displayName?.Replace(Environment.NewLine, " ");

            var question = string.Format(
                Resources.DeleteSearchItemConfirmationFormatString,
                displayName);
            // The result is a nullable bool, and only an explicit true continues; false and null
            // cancel.
            var confirmationResult = _dialogService.AskDeleteConfirmation(question, null);
            if (confirmationResult != true)
                return;

            // Every selected item is deleted in one call, while the question shows only the name
            // of SelectedItem.
            _searchItemsService.DeleteSearchItems(SelectedItems.Select(x => x.Id.Value).ToList());
        }

        protected override bool CanDelete()
        {
            var selectedItems = SelectedItems;
            // Every selected item must be editable by the user, so one item without rights
            // disables delete for the whole selection.
            return (selectedItems?.Any() == true)
                   && SelectedItems.All(x => _searchItemsService.HasRightsToEditSearchItem(x.Id.Value));
        }

        protected override bool CanEdit()
        {
            // Renaming needs exactly one selected item with edit rights and no edit already in
            // progress.
            return Items == null
                ? false
                : SelectedItems != null
                  && SelectedItems.Count() == 1
                  && _searchItemsService.HasRightsToEditSearchItem(SelectedItem.Id.Value)
                  && !IsEditing;
        }

        protected override void SaveChanges()
        {
            base.SaveChanges();

            // The base saves first. Then the new name is written through the service, and the view
            // is refreshed so sorting and filtering see it.
            IsEditing = false;

            _searchItemsService.EditSearchItemName(SelectedItem.Source.Id, SelectedItem.Name);

            ItemsSource.View.Refresh();
        }

        protected override void NavigateToSelectedItem(IBrowserItem item)
        {
            // Does nothing for a null item or when the panel is not on the actual version.
            if (item == null || !_searchPanelViewModel.IsActualVersion)
                return;

            var state = SearchItemsService.GetSearchSetStateFromDataObj(item.Source);
            _searchPanelViewModel.OpenSearchSet(state);
            // Unlike PreviewSearchSet, opening from the browser also runs the search.
            _searchPanelViewModel.SearchAll();
        }

        private void NavigateToSelectedItems(IBrowserItem[] items)
        {
            if (!items.Any() || !_searchPanelViewModel.IsActualVersion)
                return;

            // A single item opens its own stored search set.
            if (items.Length == 1)
            {
                NavigateToSelectedItem(items[0]);
                return;
            }

            // Several items are combined into an unsaved search set whose root group uses Or and
            // which holds only references to the items.
            var searchSetReferences = new List<SearchSetReferenceExpressionState>(items.Length);
            for (int i = 0; i < items.Length; ++i)
            {
                var item = items[i];
                if (item.Id != null)
                {
                    // Sequence numbers follow array positions, so skipped items leave gaps; for
                    // example, [A, B with no id, C] gives references numbered 0 and 2.
                    searchSetReferences.Add(new SearchSetReferenceExpressionState
                    {
                        Value = item.Id.Value,
                        Name = item.Name,
                        SequenceNumber = i
                    });
                }
            }

            _searchPanelViewModel.OpenSearchSet(new SearchSetStateEx(
                Guid.Empty,
                new SearchSetState
                {
                    RootGroup = new SearchSetGroupState
                    {
                        GroupingOperator = SearchSetLogicalOperator.Or
                    }
                },
                new List<CollisionSearchSetExpressionState>(),
                searchSetReferences));

            _searchPanelViewModel.SearchAll();
        }
    }
}
