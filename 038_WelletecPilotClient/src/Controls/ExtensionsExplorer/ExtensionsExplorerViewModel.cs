/*
 * Builds two separate views. The first is an objects list, made by the factory with a filter for
 * extension types and a fresh node factory, and shown in a list viewer without a vertical toolbar.
 * The second is a list of titles fed by the watcher's callbacks. Each callback names an extension
 * object by id. Dispose must be called to stop the callbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;
using Unity.Resolution;
using IEventAggregator = Welletec.Pilot.SDK.IEventAggregator;

namespace Welletec.Pilot.Client.Controls.ExtensionsExplorer
{
    /// <summary>
    /// The extensions explorer that DialogService.ShowExtensionsExplorer (and the options dialog)
    /// shows: the extension objects' list (ExtensionObjectsListViewModel), where packages are added
    /// and replaced; and the titles of the extensions stored under the extensions root, through
    /// extension folders, kept up to date by an ExtensionsWatcher until the view model is disposed.
    /// </summary>
    public class ExtensionsExplorerViewModel : PropertyChangedBase, IExtensionWatcherListener, IDisposable
    {
        private readonly IProjectionsRepository _repository;
        /// <summary>
        /// Maps each id to the title text actually shown, so removal finds that text even when the
        /// cached object has changed or is gone.
        /// </summary>
        private readonly Dictionary<Guid, string> _titles = new Dictionary<Guid, string>();
        private readonly ExtensionsWatcher _watcher;

        public ExtensionsExplorerViewModel(IViewModelFactory modelFactory, IEventAggregator eventAggregator, IDialogService dialogService,
            IContextWrapper context, IConnectionListener connectionListener)
        {
            _repository = context.GetRepository();
            Extensions = new ObservableCollection<string>();
            // This instance is the listener. _repository and Extensions are set before the watcher
            // is created, because callbacks use them.
            _watcher = new ExtensionsWatcher(DObject.ExtensionRootId, _repository, connectionListener, dialogService.UiThreadDispatcher, this, false);

            var listViewModel = modelFactory.Create<ExtensionObjectsListViewModel>(
                new DependencyOverride<ObjectsViewProperties>(new ObjectsViewProperties(new ExtensionsTypeFilter(context, dialogService.UiThreadDispatcher))),
                new DependencyOverride<INodeViewModelFactory>(new NodeViewModelFactory()));
            var listViewerViewModel = new ObjectListViewerViewModel(listViewModel, eventAggregator, context, connectionListener, modelFactory, dialogService)
            {
                VerticalToolbarViewModel = null
            };
            listViewerViewModel.NavigationControlViewModel.UpdateContextMenuViewModel(listViewModel);
            ObjectListViewerViewModel = listViewerViewModel;
        }

        public IObjectListViewerViewModel ObjectListViewerViewModel { get; }

        public ObservableCollection<string> Extensions { get; }

        public void OnAdded(Guid objId, Guid fileId)
        {
            // An object missing from the cache shows its id as text.
            var title = _repository.GetCachedObject(objId)?.Title ?? objId.ToString();
            _titles[objId] = title;
            // Two extensions with the same title show the same string twice. Removing either one
            // removes the first equal string, which looks the same.
            Extensions.Add(title);
        }

        public void OnRemoved(Guid objId, Guid fileId)
        {
            if (_titles.TryGetValue(objId, out var title))
            {
                _titles.Remove(objId);
                Extensions.Remove(title);
            }
        }

        public void OnUpdated(Guid objId, Guid fileId)
        {
            // Removal followed by addition, so an updated title moves to the end of the list.
            OnRemoved(objId, fileId);
            OnAdded(objId, fileId);
        }

        /// <summary>
        /// Nothing to do here; items arrive through OnAdded.
        /// </summary>
        public void OnInitialized()
        {
        }

        public void Dispose()
        {
            // Disposing the watcher stops further callbacks into this view model.
            _watcher.Dispose();
        }
    }
}
