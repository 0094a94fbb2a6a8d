/*
 * ExtensionHost loads plugin assemblies from one directory through a SingleDomainPluginLoader,
 * pulls a fixed set of SDK extension interfaces out of that loader and keeps the results in a
 * registry keyed by interface type, which callers query with Resolve and GetServices. The
 * constructor checks the directory, loads and registers, then publishes LoadedEventArgs to every
 * registered IEventAggregator. Dispose reverses this: it publishes UnloadedEventArgs, disposes
 * registered services that implement IDisposable, empties the registry, and then disposes the
 * exports container and the loader. Every read and write of the registry locks the dictionary
 * itself.
 */
using Welletec.Pilot.PluginObjects;
using Welletec.Pilot.PluginLoader.ClientHost;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Automation;
using Welletec.Pilot.SDK.ClearCache;
using Welletec.Pilot.SDK.Commands;
using Welletec.Pilot.SDK.HotKey;
using Welletec.Pilot.SDK.Menu;
using Welletec.Pilot.SDK.ObjectCard;
using Welletec.Pilot.SDK.Reports;
using Welletec.Pilot.SDK.Tabs;
using Welletec.Pilot.SDK.Toolbar;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.PluginLoader.Loader
{
    public class ExtensionHost : IDisposable
    {
        /// <summary>
        /// Stays null when no file matches the search pattern, and Dispose resets it to null. It is
        /// protected so an override of LoadPlugin can assign its own loader.
        /// </summary>
        protected PluginLoaderBase _loader;
        private readonly IExportsContainer _exportsContainer;
        private readonly Guid _extensionId;
        protected readonly ILog _logger = LogManager.GetLogger(typeof(ExtensionHost));
        /// <summary>
        /// The key is the TService type argument used at registration, not the runtime type of the
        /// object. Each key holds its services in registration order, and one object can appear
        /// under several keys.
        /// </summary>
        private readonly Dictionary<Type, List<object>> _serviceContainer = new Dictionary<Type, List<object>>();

        public ExtensionHost(string directory, string searchPattern, IExportsContainer exportsContainer, Guid extensionId)
        {
            _exportsContainer = exportsContainer;
            _extensionId = extensionId;
            // A missing directory throws. An existing directory with no matching files returns
            // with an empty registry and no Loaded event, and Dispose still handles that state
            // because it checks _loader for null.
            if (!System.IO.Directory.Exists(directory))
            {
                throw new System.IO.DirectoryNotFoundException(directory);
            }

            if (!System.IO.Directory.GetFiles(directory, searchPattern).Any())
            {
                return;
            }

            // LoadPlugin is virtual and runs from this constructor, so an override executes before
            // the body of any derived constructor, while the derived fields are still unset.
            LoadPlugin(directory, searchPattern, exportsContainer);
            // Published only after registration, so event aggregators exported by the plugin are
            // already in the registry to receive it.
            PublishEvent(new LoadedEventArgs());
        }

        public IEnumerable<Type> GetServices()
        {
            lock (_serviceContainer)
            {
                // Returns a copied list, so callers can enumerate it without holding the lock.
                return _serviceContainer.Keys.ToList();
            }
        }

        public IEnumerable<TService> Resolve<TService>()
        {
            lock (_serviceContainer)
            {
                // Lookup is by exact key. A service registered only under IReportExtension2 is not
                // returned for IReportExtension. An unknown type yields an empty sequence, and a
                // found list is copied so later registrations do not affect the result.
                return _serviceContainer.TryGetValue(typeof(TService), out List<object> list) ? list.OfType<TService>().ToList() : Enumerable.Empty<TService>();
            }
        }

        public virtual void Dispose()
        {
            // Runs before the registry is cleared, because PublishEvent finds its aggregators
            // through the registry and would find none afterwards.
            PublishEvent(new UnloadedEventArgs());
            lock (_serviceContainer)
            {
                // An object registered under several keys is disposed once per key. This loop sits
                // outside the try below, so an exception here leaves Dispose before the exports
                // container and the loader are disposed.
                foreach (IDisposable disposable in _serviceContainer.Values.SelectMany(x => x).OfType<IDisposable>())
                {
                    disposable.Dispose();
                }

                _serviceContainer.Clear();
            }

            // The exports container is disposed before the loader. An exception from either is
            // logged and not rethrown, and if the container throws, the loader is not disposed.
            try
            {
                _exportsContainer.Dispose();
                if (_loader != null)
                {
                    _loader.Dispose();
                    _loader = null;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// A ReflectionTypeLoadException is rethrown as PluginLoadException carrying its
        /// LoaderExceptions. Any other failure is rethrown as PluginException named after the
        /// directory's extension, and in both cases the loader is disposed first.
        /// </summary>
        protected virtual void LoadPlugin(string directory, string searchPattern, IExportsContainer exportsContainer)
        {
            try
            {
                _loader = new SingleDomainPluginLoader();
                _loader.LoadPlugin(directory, searchPattern, exportsContainer);
                // Registration sits inside the try, so a failure while resolving services also
                // disposes the loader and is rethrown wrapped.
                RegisterServices(_loader);
            }
            catch (System.Reflection.ReflectionTypeLoadException ex)
            {
                _logger.Error(ex);
                // DisposeSafe keeps a failure during loader disposal from replacing the exception
                // being reported.
                DisposeSafe(_loader);

                throw new PluginLoadException(ex.LoaderExceptions);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                DisposeSafe(_loader);
                throw new PluginException(AppDomainEx.GetExtensionName(directory), ex);
            }
        }

        /// <summary>
        /// Accepts null, and logs any exception from Dispose instead of rethrowing it.
        /// </summary>
        protected void DisposeSafe(IDisposable toDispose)
        {
            try
            {
                if (toDispose != null)
                    toDispose.Dispose();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Single-instance interfaces go through Resolve, and a null result registers nothing.
        /// Interfaces where several plugins can contribute go through ResolveMany and register each
        /// instance under the same key. The order of these calls sets the order in which
        /// Resolve&lt;TService&gt; returns services.
        /// </summary>
        protected void RegisterServices(PluginLoaderBase loader)
        {
            // PublishEvent delivers the Loaded and Unloaded events only to aggregators registered
            // here.
            RegisterService(() => Resolve<IEventAggregator>(loader));

            RegisterService(() => Resolve<IObjectContextMenu>(loader));
            RegisterService(() => Resolve<IStorageContextMenu>(loader));
            RegisterService(() => Resolve<IMainMenu>(loader));
            RegisterService(() => Resolve<ISystemTrayMenu>(loader));
            RegisterService(() => Resolve<INewTabPage>(loader));
            RegisterService(() => Resolve<ITabsExtension<DocumentExplorerDetailsTabsContext>>(loader));
            RegisterService(() => Resolve<IToolbar<ObjectsViewContext>>(loader));
            RegisterService(() => Resolve<IToolbar<CalendarObjectsViewContext>>(loader));
            RegisterService(() => Resolve<IToolbar<DocumentFilesContext>>(loader));
            RegisterService(() => Resolve<IToolbar<LinkedObjectsContext>>(loader));
            RegisterService(() => Resolve<IToolbar<XpsMergerContext>>(loader));
            RegisterService(() => Resolve<IToolbar<XpsRenderContext>>(loader));
            RegisterService(() => Resolve<IToolbar<ObjectDialogPreviewContext>>(loader));
            RegisterService(() => Resolve<IMenu<ObjectsViewContext>>(loader));
            RegisterService(() => Resolve<IMenu<CalendarObjectsViewContext>>(loader));
            RegisterService(() => Resolve<IMenu<MainViewContext>>(loader));
            RegisterService(() => Resolve<IMenu<SystemTrayContext>>(loader));
            RegisterService(() => Resolve<IMenu<StorageContext>>(loader));
            RegisterService(() => Resolve<IMenu<GraphicLayerElementContext>>(loader));
            RegisterService(() => Resolve<IMenu<XpsRenderClickPointContext>>(loader));
            RegisterService(() => Resolve<IMenu<DocumentFilesContext>>(loader));
            RegisterService(() => Resolve<IMenu<LinkedObjectsContext>>(loader));
            RegisterService(() => Resolve<IMenu<TasksTemplatesViewContext>>(loader));
            RegisterService(() => Resolve<IHotKey<ObjectsViewContext>>(loader));
            RegisterService(() => Resolve<IHotKey<XpsRenderContext>>(loader));
            RegisterService(() => Resolve<IAutoimportHandler>(loader));
            RegisterService(() => Resolve<INavigationRequestHandler>(loader));
            RegisterService(() => Resolve<IFileHandler>(loader));
            RegisterService(() => Resolve<IDocumentFileHandler>(loader));
            RegisterService(() => Resolve<IPrintHandler>(loader));
            RegisterService(() => Resolve<INotificationsHandler>(loader));
            RegisterService(() => Resolve<IXpsViewer>(loader));
            RegisterService(() => Resolve<ITabStateHandler>(loader));
            RegisterService(() => Resolve<ITaskContextMenu>(loader));
            RegisterService(() => Resolve<IToolbar<TasksViewContext2>>(loader));
            RegisterService(() => Resolve<IToolbar<LinkedTasksContext2>>(loader));
            RegisterService(() => Resolve<IMenu<TasksViewContext2>>(loader));
            RegisterService(() => Resolve<IMenu<LinkedTasksContext2>>(loader));
            RegisterService(() => Resolve<IClearCache>(loader));
            RegisterService(() => Resolve<IToolbar<DocumentAnnotationsListContext>>(loader));
            RegisterService(() => Resolve<IMenu<DocumentAnnotationsListContext>>(loader));
            RegisterService(() => Resolve<IMenu<SignatureRequestsContext>>(loader));
            RegisterService(() => Resolve<IMenu<AttachmentManagerContext>>(loader));
            RegisterService(() => Resolve<IDocumentCryptoProvider>(loader));
            RegisterService(() => Resolve<ICryptoProvider>(loader));
            RegisterService(() => Resolve<ICertificateManager>(loader));
            RegisterService(() => Resolve<IAutomationSigner>(loader));
            RegisterService(() => Resolve<ICryptoProvider2>(loader));
            RegisterService(() => Resolve<ICryptoProvider3>(loader));
            RegisterService(() => Resolve<ICertificateSelector>(loader));

            foreach (var handler in ResolveMany<IObjectCardHandler>(loader))
            {
                // RegisterService calls the lambda immediately, so each call captures and
                // registers the current handler.
                var objectCardHandlerLocal = handler;
                RegisterService(() => objectCardHandlerLocal);
            }

            foreach (var handler in ResolveMany<IObjectCardValidationBeforeSubmitHandler>(loader))
            {
                var validationHandlerLocal = handler;
                RegisterService(() => validationHandlerLocal);
            }

            foreach (var handler in ResolveMany<IWorkflowObjectCardValidationBeforeSubmitHandler>(loader))
            {
                var workflowValidationHandlerLocal = handler;
                RegisterService(() => workflowValidationHandlerLocal);
            }

            foreach (var data in ResolveMany<IDataPlugin>(loader))
            {
                var plugin = data;
                RegisterService(() => plugin);
            }

            foreach (var plugin in ResolveMany<IObjectChangeHandler>(loader))
            {
                var objectChangeHandlerLocal = plugin;
                RegisterService(() => objectChangeHandlerLocal);
            }

            foreach (var data in ResolveMany<IObjectChangeProcessor>(loader))
            {
                var objectChangeProcessorLocal = data;
                // Each processor is wrapped together with this host's extension id and registered
                // under IExtensionObjectChangeProcessor. Resolve<IObjectChangeProcessor> on this
                // host therefore returns nothing.
                RegisterService<IExtensionObjectChangeProcessor>(() => new ExtensionObjectChangeProcessor(_extensionId, objectChangeProcessorLocal));
            }

            foreach (var data in ResolveMany<IPilotStorageListener>(loader))
            {
                var listenerLocal = data;
                RegisterService(() => listenerLocal);
            }

            foreach (var data in ResolveMany<IReportExtension>(loader))
            {
                // IReportExtension and IReportExtension2 are resolved separately, so an object
                // exported as both is registered under both keys.
                var listenerLocal = data;
                RegisterService(() => listenerLocal);
            }

            foreach (var data in ResolveMany<IReportExtension2>(loader))
            {
                var listenerLocal = data;
                RegisterService(() => listenerLocal);
            }

            foreach (var data in ResolveMany<ISettingsFeature>(loader))
            {
                var sf = data;
                RegisterService(() => sf);
            }
            
            foreach (var pluginHandler in ResolveMany<ICommandHandler>(loader))
            {
                var handler = pluginHandler;
                RegisterService(() => handler);
            }

            foreach (var activity in ResolveMany<IAutomationActivity>(loader))
            {
                var activity1 = activity;
                RegisterService(() => activity1);
            }

            foreach (var provider in ResolveMany<IDocumentsExplorerDetailsViewProvider>(loader))
            {
                var explorerDetailsViewProviderLocal = provider;
                RegisterService(() => explorerDetailsViewProviderLocal);
            }

            foreach (var xpsAnnotationHandler in ResolveMany<IXpsAnnotationHandler>(loader))
            {
                var xpsAnnotationHandlerLocal = xpsAnnotationHandler;
                RegisterService(() => xpsAnnotationHandlerLocal);
            }

            foreach (var pdfStamper in ResolveMany<IPdfStamper>(loader))
            {
                var pdfStamperLocal = pdfStamper;
                RegisterService(() => pdfStamperLocal);
            }

            foreach (var htmlRenderer in ResolveMany<IHtmlRenderer>(loader))
            {
                var htmlRendererLocal = htmlRenderer;
                RegisterService(() => htmlRendererLocal);
            }

            foreach (var sf2 in ResolveMany<ISettingsFeature2>(loader))
            {
                var sf = sf2;
                RegisterService(() => sf);
            }
        }

        /// <summary>
        /// A TypeLoadException from the loader is treated as "no export", so one unloadable
        /// interface does not stop the rest from registering. Other exceptions propagate to
        /// LoadPlugin, which wraps them.
        /// </summary>
        private static T Resolve<T>(PluginLoaderBase loader) where T : class
        {
            try
            {
                return loader.Resolve<T>();
            }
            catch (TypeLoadException)
            {
                return null;
            }
        }

        /// <summary>
        /// Only a TypeLoadException raised by the call itself is caught. One raised later while the
        /// returned sequence is enumerated in RegisterServices reaches LoadPlugin.
        /// </summary>
        private static IEnumerable<T> ResolveMany<T>(PluginLoaderBase loader) where T : class
        {
            try
            {
                return loader.ResolveMany<T>();
            }
            catch (TypeLoadException)
            {
                return Enumerable.Empty<T>();
            }
        }

        /// <summary>
        /// getService runs outside the lock, and a null result is skipped. The list for a key is
        /// created on its first registration. For example,
        /// Resolve&lt;IMenu&lt;ObjectsViewContext&gt;&gt; returning an object adds it under
        /// IMenu&lt;ObjectsViewContext&gt;.
        /// </summary>
        private void RegisterService<TService>(Func<TService> getService)
        {
            var service = getService();
            if (service != null)
            {
                lock (_serviceContainer)
                {
                    if (!_serviceContainer.TryGetValue(typeof(TService), out List<object> list))
                    {
                        list = new List<object>();
                        _serviceContainer[typeof(TService)] = list;
                    }

                    list.Add(service);
                }
            }
        }

        /// <summary>
        /// Enumerates a copied list of aggregators, so no lock is held while each Publish call
        /// runs.
        /// </summary>
        private void PublishEvent(MarshalByRefObject loadedEventArgs)
        {
            foreach (var eventAggregator in Resolve<IEventAggregator>())
            {
                eventAggregator.Publish(loadedEventArgs);
            }
        }
    }
}
