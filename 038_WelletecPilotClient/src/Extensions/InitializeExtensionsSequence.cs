/*
 * Drives extension start-up in stages. Initialize starts the system extensions, then the developer
 * preload extensions from the local Preload folder if any are found. Once those have loaded,
 * OnDevelopExtensionsLoaded searches the server's Preload folder and loads its extensions. Once
 * they have loaded, OnPreloadExtensionsLoaded tells the caller's listener and starts the remaining
 * developer and server extensions. OnExtensionLoaded routes each load report to the developer or
 * server tracker, and both trackers call back through InitListener, which posts the next stage
 * onto the context dispatcher.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using System.IO;
using System;

namespace Welletec.Pilot.Client.Extensions
{
    internal class InitializeExtensionsSequence
    {
        private readonly IExtensionInitListener _initListener;
        private readonly IContextWrapper _context;
        private readonly IExtensionLoader _extensionLoader;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly DeveloperExtensionsInitializeService _developInitService;
        private readonly ExtensionsInitializeService _initService;

        public InitializeExtensionsSequence(
            IExtensionInitListener initListener,
            IContextWrapper context,
            IExtensionLoader extensionLoader,
            IContextThreadDispatcher dispatcher)
        {
            _initListener = initListener;
            _context = context;
            _extensionLoader = extensionLoader;
            _dispatcher = dispatcher;

            // The server tracker's callback is the last stage, so it is built before the developer
            // tracker, whose callback starts that tracker's search.
            var systemInitListener = new InitListener(OnPreloadExtensionsLoaded, dispatcher);
            _initService = new ExtensionsInitializeService(systemInitListener, context.GetRepository(), context.GetConnectionListener(_dispatcher), _dispatcher);
            var localCachePath = context.GetLocalCachePath();
            var developListener = new InitListener(OnDevelopExtensionsLoaded, dispatcher);
            _developInitService = new DeveloperExtensionsInitializeService(localCachePath, developListener);
        }

        public void Initialize()
        {
            // With plugins disabled, the caller is told at once and none of the stages run.
            if (CmdArgs.NoPlugins)
            {
                _initListener?.OnInitialized();
                return;
            }
            string systemFolder = SpecialDirectoryProvider.GetSystemExtensionsFolder();
            _extensionLoader.StartLoadSystemExtensions(systemFolder);
            // When no folders were queued, the tracker has already notified its listener, so
            // returning here still advances the chain to OnDevelopExtensionsLoaded.
            if (!_developInitService.FindPreloadExtensions())
            {
                return;
            }

            var preloadFolder = _developInitService.GetPreloadFolder();
            // The second argument is empty here, while the later full developer load passes the
            // Preload folder in that position.
            _extensionLoader.StartLoadDeveloperExtensions(preloadFolder, string.Empty);
        }

        private async void OnDevelopExtensionsLoaded()
        {
            // A null result means the search found nothing to wait for and has already reported,
            // which still moves on to OnPreloadExtensionsLoaded.
            var preloadFolder = await _initService.FindPreloadFolder(DObject.ExtensionRootId);
            if (preloadFolder != null)
                _extensionLoader.StartLoadExtensions(preloadFolder.Id, false);
        }

        private void OnPreloadExtensionsLoaded()
        {
            // The caller's listener hears of initialization before the remaining developer and
            // server extensions begin loading.
            _initListener?.OnInitialized();

            var developmentFolder = SpecialDirectoryProvider.GetLocalDevelopmentDirectory(_context.GetLocalCachePath());
            var preloadFolder = Path.Combine(developmentFolder, "Preload");
            _extensionLoader.StartLoadDeveloperExtensions(developmentFolder, preloadFolder);
            _extensionLoader.StartLoadExtensions(DObject.ExtensionRootId, true);
        }

        public void OnExtensionLoaded(Guid id, string installPath)
        {
            // Paths inside the local development directory go to the developer tracker, keyed by
            // path; everything else goes to the server tracker, keyed by id.
            if (_developInitService.IsDevelopExtensionPath(installPath))
            {
                _developInitService.OnLoaded(installPath);
                return;
            }

            _initService.OnLoad(id);
        }

        private class InitListener : IExtensionInitListener
        {
            private readonly System.Action _actionOnInitialize;
            private readonly IContextThreadDispatcher _dispatcher;

            public InitListener(System.Action actionOnInitialize, IContextThreadDispatcher dispatcher)
            {
                _actionOnInitialize = actionOnInitialize;
                _dispatcher = dispatcher;
            }

            public void OnInitialized()
            {
                // BeginInvoke runs the next stage later on the dispatcher thread, outside the
                // tracker's own call stack.
                _dispatcher.BeginInvoke(() => _actionOnInitialize?.Invoke());
            }
        }
    }
}
