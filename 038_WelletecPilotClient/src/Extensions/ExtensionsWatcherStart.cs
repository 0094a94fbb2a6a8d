using System;
using Welletec.Pilot.Client.Common.ObjectsWatcher;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Extensions
{
    /// <summary>
    /// The watcher's start, which ExtensionsObserverSession.StartLoadExtensions calls: it watches
    /// the extensions under the root, walking into extension folders. When the unused extension
    /// folders are to be cleared, the listener hears OnInitialized once everything under the root
    /// has loaded, so it knows every extension that stays.
    /// </summary>
    internal partial class ExtensionsWatcher
    {
        private const string ExtensionTypeName = "Extension";
        private const string ExtensionFolderTypeName = "Extension_folder";

        public ExtensionsWatcher(Guid rootId,
            IProjectionsRepository repository,
            IConnectionListener connectionListener,
            IContextThreadDispatcher dispatcher,
            IExtensionWatcherListener listener,
            bool clearUnusedExtFolders)
            : base(rootId, new[] { ExtensionTypeName }, new[] { ExtensionFolderTypeName }, repository, connectionListener, dispatcher)
        {
            _listener = listener;
            ObservableHierarchyInitListener initListener = null;
            if (clearUnusedExtFolders)
            {
                initListener = new ObservableHierarchyInitListener(rootId);
                initListener.AllDescendantsLoaded += OnWatcherInitialized;
            }
            Init(initListener);
        }
    }
}
