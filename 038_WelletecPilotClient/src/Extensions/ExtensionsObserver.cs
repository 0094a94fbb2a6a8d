/*
 * Keeps one extensions session at a time and relays what happens in it. Load tears down any
 * earlier session, builds the container and session from Load's arguments plus the services held
 * since construction, hooks the session's Changed to this object's Changed, and starts the
 * initialization sequence; Unload undoes all of this. Service lookups go to the current session,
 * or yield nothing when none is loaded. Listeners registered by service type outlive sessions, and
 * Notify fans a change out to a snapshot of them. The sequence reports back through Loaded and
 * OnInitialized, which set IsInitialized and raise Initialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.DocumentPreview;
using Welletec.Pilot.Client.TasksNext.TaskObjectCard;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.Common;
using Welletec.Pilot.PluginLoader.Loader;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK.Reports;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.Commands;
using IClientDialogsService = Welletec.Pilot.Client.Services.IClientDialogsService;

namespace Welletec.Pilot.Client.Extensions
{
    /// <summary>
    /// The client's extensions: Load makes the container the extensions are loaded into and the
    /// session that installs them, and starts them in InitializeExtensionsSequence's order.
    /// Subscribers of a service type hear of every change of that service; Initialized is raised
    /// once the preloaded extensions are in.
    /// </summary>
    public class ExtensionsObserver : DispatchingNotifier, IExtensionsObserver, Welletec.Pilot.Common.IExtensionsService, IExtensionObserverNotifier, IExtensionInitListener
    {
        /// <summary>
        /// Services given at construction and reused by every Load; the ones that belong to a
        /// single session come in as Load's arguments.
        /// </summary>
        private readonly IDialogService _dialogService;
        private readonly ConnectionListener _connectionListener;
        private readonly IExceptionListener _exceptionListener;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IReportParameterProvider _reportParameterProvider;
        private readonly IMultiSelectManager _multiSelectManager;
        private readonly IReportStorage _reportStorage;
        /// <summary>
        /// Listeners by the service type they subscribed to.
        /// </summary>
        private readonly Dictionary<Type, List<object>> _listeners = new Dictionary<Type, List<object>>();
        /// <summary>
        /// Backs the Changed event: handlers are added and removed through it, and it is raised
        /// only from OnSessionChanged.
        /// </summary>
        private readonly FastSmartWeakEventThreadSafe<EventHandler> _changedEvent = new FastSmartWeakEventThreadSafe<EventHandler>();

        /// <summary>
        /// Both are null before the first Load and after Unload; GetService, Unload and Loaded copy
        /// them into locals first, so a field cleared meanwhile does not change the call in
        /// progress.
        /// </summary>
        private ExtensionsObserverSession _session;
        private InitializeExtensionsSequence _sequence;

        public ExtensionsObserver(IDialogService dialogService,
                                  ConnectionListener connectionListener,
                                  IExceptionListener exceptionListener,
                                  IContextThreadDispatcher dispatcher,
                                  IReportParameterProvider reportParamProvider,
                                  IMultiSelectManager multiSelectManager,
                                  IReportStorage reportStorage)
        {
            _dialogService = dialogService;
            _connectionListener = connectionListener;
            _exceptionListener = exceptionListener;
            _dispatcher = dispatcher;
            _reportParameterProvider = reportParamProvider;
            _multiSelectManager = multiSelectManager;
            _reportStorage = reportStorage;
        }

        /// <summary>
        /// Raised by Loading with an extension's title, synchronously on the thread that calls
        /// Loading.
        /// </summary>
        public event EventHandler<ExtensionLoadingEventArgs> ExtensionLoading;

        public event EventHandler Initialized;

        /// <summary>
        /// Set only by OnInitialized and cleared by Unload, so it reads false again while a new
        /// Load's sequence is running.
        /// </summary>
        public bool IsInitialized { get; private set; }

        public event EventHandler Changed
        {
            add { _changedEvent.Add(value); }
            remove { _changedEvent.Remove(value); }
        }

        /// <summary>
        /// A session loaded before is let go first, with its extensions.
        /// </summary>
        public void Load(IContextWrapper context, ITabsService tabsService, ICommand restartClientCommand, IClientDialogsService clientDialogsService,
            IPilotStorage storage, IApplicationSettingsProvider applicationSettingsProvider, IDocumentMergerTab documentMergerTab, IXpsViewerTab xpsViewerTab, IExtensionCommandsService extensionCommandsService,
            ICommandsController commandsController, IPathInfoProvider pathInfoProvider, IViewModelContext viewModelContext, IDocumentExplorerTab documentExplorerTab, ICalendarObserver calendarObserver,
            IReportExtension2 reportExtension)
        {
            // Unload returns at once when no session exists, so the first Load goes straight on.
            Unload();

            var repository = context.GetRepository();
            var viewControlProvider = new ExtensionDocumentViewControlProvider(viewModelContext,
                new DocumentContainerFactory(_dispatcher) { ExtensionsObserver = this }, _dialogService, context, _multiSelectManager);
            viewControlProvider.Initialize(this);

            var container = new ExtensionsContainer(context,
                tabsService,
                new PilotDialogService(context, clientDialogsService, applicationSettingsProvider.Settings),
                storage,
                _dispatcher,
                applicationSettingsProvider,
                documentMergerTab,
                xpsViewerTab,
                new ExtensionHostFactory(),
                extensionCommandsService,
                commandsController,
                pathInfoProvider,
                new ExtensionChatControlsProvider(viewModelContext),
                new ExtensionObjectCardControlProvider(viewModelContext),
                viewModelContext.ReportsProvider,
                documentExplorerTab,
                new AttachmentToTaskAutoFillWorker(repository, new AsyncObjectLoader(repository, _connectionListener, _dispatcher)),
                this,
                _reportParameterProvider,
                _multiSelectManager,
                _reportStorage,
                calendarObserver,
                viewControlProvider,
                reportExtension);

            // The session is built before its Changed is hooked and before the sequence exists, so
            // the sequence is always made around a ready session.
            _session = new ExtensionsObserverSession(context, _dialogService, this, restartClientCommand, _exceptionListener, _dispatcher, container);
            // Matched by the unsubscribe in Unload; without that, an old session's Changed would
            // keep reaching this observer.
            _session.Changed += OnSessionChanged;
            _sequence = new InitializeExtensionsSequence(this, context, _session, _dispatcher);
            // Starts the preloaded extensions; IsInitialized stays false until the sequence calls
            // OnInitialized.
            _sequence.Initialize();
        }

        /// <summary>
        /// Removes every loaded extension and stops the session; nothing is loaded until the next
        /// Load.
        /// </summary>
        public void Unload()
        {
            // The fields are cleared before Dispose, so GetService and Loaded already see no
            // session while disposal runs.
            var session = _session;
            if (session == null)
                return;
            _session = null;
            _sequence = null;
            IsInitialized = false;
            // Disposing removes the extensions, and subscribers hear of it through Changed.
            session.Dispose();
            // The handler is detached only after Dispose, so the Changed raised during disposal
            // still reaches this observer's subscribers.
            session.Changed -= OnSessionChanged;
        }

        public IEnumerable<T> GetService<T>()
        {
            var session = _session;
            // With no session loaded, callers get an empty sequence, never null.
            return session == null ? Enumerable.Empty<T>() : session.GetService<T>();
        }

        public void Subscribe<T>(IListener<T> listener)
        {
            // The same lock guards Subscribe, Unsubscribe and the read in Notify.
            lock (_listeners)
            {
                // A type's list is made for its first subscriber and never removed, even when
                // Unsubscribe empties it; the same listener subscribed twice is stored twice and
                // told twice.
                if (!_listeners.TryGetValue(typeof(T), out var listeners))
                {
                    listeners = new List<object>();
                    _listeners[typeof(T)] = listeners;
                }
                listeners.Add(listener);
            }
        }

        public void Unsubscribe<T>(IListener<T> listener)
        {
            lock (_listeners)
            {
                // An unknown listener or type is ignored; List.Remove drops only the first of
                // duplicate entries.
                if (_listeners.TryGetValue(typeof(T), out var listeners))
                    listeners.Remove(listener);
            }
        }

        /// <summary>
        /// An extension's services of type T came or went: every listener of T is told, on its
        /// own dispatcher when it names one.
        /// </summary>
        public void Notify<T>(IEnumerable<T> services, Guid extensionId)
        {
            List<IListener<T>> listeners;
            // Listeners are copied under the lock and told outside it, so one that subscribes or
            // unsubscribes while being told does not change this loop.
            lock (_listeners)
            {
                if (!_listeners.TryGetValue(typeof(T), out var subscribed))
                    return;
                // The cast holds because Subscribe<T> stores only IListener<T> under typeof(T).
                listeners = subscribed.Cast<IListener<T>>().ToList();
            }

            foreach (var listener in listeners)
            {
                // A null services argument reaches listeners as an empty sequence.
                AsDispatching(listener, () => listener.Notify(services ?? Enumerable.Empty<T>()));
            }
        }

        public void Loaded(Guid extensionId, string installFolder)
        {
            // The sequence counts the preloaded extensions on its own thread.
            var sequence = _sequence;
            if (sequence != null)
                _dispatcher.BeginInvoke(() => sequence.OnExtensionLoaded(extensionId, installFolder));
        }

        public void Loading(string extensionTitle)
        {
            ExtensionLoading?.Invoke(this, new ExtensionLoadingEventArgs(extensionTitle));
        }

        /// <summary>
        /// The preloaded extensions are in: called once by the initialization sequence.
        /// </summary>
        public void OnInitialized()
        {
            IsInitialized = true;
            // Raised synchronously after IsInitialized is set, so handlers already read it as
            // true.
            Initialized?.Invoke(this, EventArgs.Empty);
        }

        private void OnSessionChanged(object sender, EventArgs e)
        {
            // Re-raised with this observer as the sender, so subscribers of Changed never receive
            // the session itself.
            _changedEvent.Raise(this, e);
        }
    }
}
