/*
 * Backs a dialog that picks search sets from a tree rooted at a coordination model. Selected
 * objects are kept in a dictionary keyed by Id; Apply is enabled only while that dictionary is not
 * empty, and Cancel clears it before closing. The view model also acts as the tree's search set
 * type provider, resolving the folder and set types by name. Its search listener methods do
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel;
using Welletec.Pilot.SDK;
using Welletec.Prism.Commands;

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.Dialogs
{
    internal class SearchSetSelectionDialogViewModel : PropertyChangedBase, ISearchResultListener, ISearchSetTypeProvider
    {
        private DelegateCommand _applyCommand;
        private DelegateCommand _cancelCommand;
        private IObjectsRepository _objectsRepository;
        /// <summary>
        /// Keyed by object Id, so adding the same object twice keeps one entry.
        /// </summary>
        private Dictionary<Guid, IDataObject> _selection = new Dictionary<Guid, IDataObject>();
        private readonly IType _searchFolderType;
        private readonly IType _searchSetType;

        public SearchSetSelectionDialogViewModel(IObjectsRepository repository, Guid coordinationModel, IDialogService dialogService)
        {
            _objectsRepository = repository;
            InitCommands();

            _searchFolderType = repository.GetType("bim_searchSetsFolder");
            _searchSetType = repository.GetType("bim_searchSet");
            // The types are resolved before the root item is created, because the tree and its
            // comparer ask this provider for them.
            RootItem = new RootSearchSetSelectionItem(coordinationModel, _objectsRepository, dialogService, this);
        }

        /// <summary>
        /// Builds a new list on each read.
        /// </summary>
        public List<IDataObject> SelectionSetsSelected => _selection.Values.ToList();

        private void InitCommands()
        {
            _applyCommand = new DelegateCommand(Apply, CanApply);
            _cancelCommand = new DelegateCommand(Close);
        }

        private void Apply()
        {
            CloseView(true);
        }

        private void Close()
        {
            // Clearing the selection first means that SelectionSetsSelected is empty after a
            // cancel.
            _selection.Clear();
            CloseView(false);
        }

        private bool CanApply()
        {
            return _selection.Any();
        }

        public RootSearchSetSelectionItem RootItem { get; set; }

        public DelegateCommand ApplyCommand
        {
            get { return _applyCommand; }
        }

        public DelegateCommand CloseCommand
        {
            get { return _cancelCommand; }
        }

        public void OnSearchSetResult(HashSet<IfcNodeId> result)
        {
        }

        public int GetSearchItemType()
        {
            return _searchSetType.Id;
        }

        public int GetSearchFolderType()
        {
            return _searchFolderType.Id;
        }

        public void AddSelectionId(IDataObject obj)
        {
            _selection[obj.Id] = obj;
            // Refreshes the Apply command, because CanApply depends on whether the selection is
            // empty.
            _applyCommand.RaiseCanExecuteChanged();
        }

        public void RemoveSelectionId(IDataObject obj)
        {
            // Removing an Id that is not present does nothing, but the command is still refreshed.
            _selection.Remove(obj.Id);
            _applyCommand.RaiseCanExecuteChanged();
        }

        public void SelectObjectsInViewer(IEnumerable<IfcNodeId> newViewerSelection)
        {
        }

        public void SelectObjectInTree(IfcNodeId objectToSelect)
        {
        }
    }
}
