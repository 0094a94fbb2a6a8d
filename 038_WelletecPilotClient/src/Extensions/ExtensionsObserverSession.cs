/*
 * Runs extension installation, update, removal and cleanup one at a time on a single dedicated
 * worker thread. The public entry points and the watcher callbacks (OnAdded, OnRemoved, OnUpdated,
 * OnInitialized) only queue actions. The thread started from the constructor runs those actions in
 * arrival order, logging and swallowing any exception they throw. Each pipeline it creates is kept
 * by id, so later actions and Dispose can reach it. Extensions resolved into the shared container
 * are exposed through GetService, and container changes are re-raised through Changed.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Extensions
{
    class ExtensionsObserverSession : IExtensionsService, IExtensionWatcherListener, IDisposable, IExtensionLoader
    {
        /// <summary>
        /// Pending work, guarded by locking the queue itself, which is also the monitor the worker
        /// waits on. The running action stays at the head until it finishes, and a null entry tells
        /// the worker to stop.
        /// </summary>
        private readonly Queue<Action> _queue = new Queue<Action>();
        /// <summary>
        /// Install pipelines keyed by repository object id for watched extensions, or by a fresh
        /// random id for system and developer folders.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, IPipeline> _installers = new ConcurrentDictionary<Guid, IPipeline>();
        /// <summary>
        /// Latest update pipeline per object id, kept so Dispose can release it.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, IPipeline> _updaters = new ConcurrentDictionary<Guid, IPipeline>();
        private readonly List<ExtensionsWatcher> _watchers = new List<ExtensionsWatcher>();

        private Thread _thread;
        private readonly IExtensionContainer _container;

        private readonly IContextWrapper _context;
        private readonly IDialogService _dialogService;
        private readonly IExtensionObserverNotifier _extensionNotifier;
        private readonly System.Windows.Input.ICommand _restartClientCommand;
        private readonly IExceptionListener _exceptionListener;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IProjectionsRepository _repository;
        private readonly IDisposableConnectionListener _connectionListener;

        public void StartSessionThread()
        {
            // A foreground thread, so the process stays alive until StopSessionThread ends the
            // loop.
            _thread = new Thread(Processing)
            {
                IsBackground = false,
                Name = this.GetType().Name
            };

            _thread.Start();
        }
        
        private static readonly log4net.ILog Logger
            = log4net.LogManager.GetLogger(typeof(ExtensionsObserverSession));

        private void Processing()
        {
            // Dequeue only peeks, so the loop ends when null reaches the head, and Remove takes
            // each finished action off afterwards.
            for (var action = Dequeue(); action != null; action = Dequeue())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // Failures are logged and the loop goes on, so one broken extension does not
                    // stall the rest of the queue.
                    Logger.Error("pipeline exception ", ex);
                }
                Remove(action);
            }
        }

        private void Enqueue(Action action)
        {
            lock (_queue)
            {
                _queue.Enqueue(action);
                Monitor.Pulse(_queue);
            }
        }

        private Action Dequeue()
        {
            lock (_queue)
            {
                // Looping rather than checking once guards against waking while the queue is still
                // empty.
                while (_queue.Count == 0)
                {
                    Monitor.Wait(_queue);
                }
                return _queue.Peek();
            }
        }

        private void Remove(Action action)
        {
            lock (_queue)
            {
                if (_queue.Count == 0)
                    return;
                // Checking identity keeps a finished action from removing something else. If
                // StopSessionThread clears the queue while an action runs, the head becomes the
                // null stop marker, which must stay in place to end the loop.
                if (_queue.Peek() == action)
                {
                    _queue.Dequeue();
                }
            }
        }

        private void StopSessionThread()
        {
            // Drops pending work so that the stop marker queued next becomes the head, and the
            // worker exits after its current action.
            lock (_queue)
                _queue.Clear();
            Enqueue(null);
        }

        public ExtensionsObserverSession(IContextWrapper context, 
                                         IDialogService dialogService,
                                         IExtensionObserverNotifier extensionNotifier,
                                         System.Windows.Input.ICommand restartClientCommand,
                                         IExceptionListener exceptionListener,
                                         IContextThreadDispatcher dispatcher, 
                                         IExtensionContainer extensionsContainer)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _extensionNotifier = extensionNotifier ?? throw new ArgumentNullException(nameof(extensionNotifier));
            _restartClientCommand = restartClientCommand ?? throw new ArgumentNullException(nameof(restartClientCommand));
            _exceptionListener = exceptionListener ?? throw new ArgumentNullException(nameof(exceptionListener));
            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            _container = extensionsContainer ?? throw new ArgumentNullException(nameof(extensionsContainer));

            // Both are taken once here and shared by every watcher that StartLoadExtensions
            // creates.
            _repository = context.GetRepository();
            _connectionListener = context.GetConnectionListener(dispatcher);

            // Subscribing before the thread starts means no container change raised by a queued
            // install can be missed.
            _container.Changed += OnContainerChanged;
            StartSessionThread();
        }

        public void StartLoadSystemExtensions(string rootFolder)
        {
            // Scans only the root and its immediate subfolders, giving one installer to each that
            // holds files directly. For example, a root with one DLL and two subfolders of DLLs
            // yields three installers. A missing root is ignored.
            Enqueue(() =>
            {
                if (!Directory.Exists(rootFolder))
                    return;

                SetSystemInstaller(rootFolder);
                foreach (var folder in Directory.GetDirectories(rootFolder))
                {
                    SetSystemInstaller(folder);
                }
            });
        }

        public void StartLoadExtensions(Guid rootId, bool clearUnusedExtFolders)
        {
            // Not queued: the watcher reports to this session as its listener, and those callbacks
            // queue the actual work.
            var watcher = new ExtensionsWatcher(rootId, _repository, _connectionListener, _dispatcher, this, clearUnusedExtFolders);
            _watchers.Add(watcher);
        }

        public void StartLoadDeveloperExtensions(string rootPath, string excludePath)
        {
            Enqueue(() =>
            {
                if (!Directory.Exists(rootPath))
                    return;

                SetDevInstaller(rootPath);
                foreach (var folder in Directory.GetDirectories(rootPath))
                {
                    // Exact string comparison, case included, against the paths GetDirectories
                    // builds from rootPath, so excludePath must be given in that same form.
                    if (folder.Equals(excludePath))
                        continue;
                    SetDevInstaller(folder);
                }
            });
        }

        private readonly FastSmartWeakEventThreadSafe<EventHandler> _changedEvent = new FastSmartWeakEventThreadSafe<EventHandler>();

        public event EventHandler Changed
        {
            add { _changedEvent.Add(value); }
            remove { _changedEvent.Remove(value); }
        }

        public IEnumerable<T> GetService<T>()
        {
            // Resolves every registered implementation of T from the shared container, reflecting
            // whatever installs the worker has finished so far.
            return _container == null
                ? Enumerable.Empty<T>()
                : _container.Resolve<T>();
        }

        public void OnAdded(Guid objId, Guid fileId)
        {
            // An object that already has an installer is ignored. This check runs on the caller's
            // thread, while the installer is stored only when the queued action runs.
            if (_installers.ContainsKey(objId))
                return;
            Action action = () =>
            {
                var pipelineContext =
                    new PipelineContext(_context, _container, _dialogService, _extensionNotifier, _exceptionListener, _restartClientCommand);
                var installer =
                    CmdArgs.NoPlugins
                        ? new DummyPipeline() : PipelineFactory.CreateInstaller(pipelineContext);
                var extensionSpecification = new ExtensionSpecification(objId, fileId);
                // Stored before Install, so the entry exists even if Install throws, and a later
                // OnRemoved can still reach it.
                _installers[objId] = installer;
                installer.Install(extensionSpecification);
            };
            Enqueue(action);
            
        }

        public void OnInitialized()
        {
            Action action = () =>
            {
                // Deletes plugin subfolders that no installer reports as its InstalledFolder.
                // Because this action is queued, it sees installs queued before it. Paths are
                // lowercased on both sides, so Plugins/A and plugins/a count as the same folder.
                var pluginsFolder = InstallerConfiguration.GetPluginsFolder(_context);
                if (!Directory.Exists(pluginsFolder))
                    return;

                var installedExtensionsPaths = new HashSet<string>(_installers.Values
                    .Where(i => i.InstalledFolder != null)
                    .Select(i => i.InstalledFolder.ToLowerInvariant()));
                var folder = new DirectoryInfo(pluginsFolder);

                foreach (var subFolder in folder.GetDirectories())
                {
                    if (!installedExtensionsPaths.Contains(subFolder.FullName.ToLowerInvariant()))
                    {
                        // Folders that are locked or access-denied are left behind, and the sweep
                        // moves on to the next one.
                        try
                        {
                            subFolder.Delete(true);
                        }
                        catch (IOException)
                        {
                        }
                        catch (UnauthorizedAccessException)
                        {
                        }
                    }
                }
            };
            Enqueue(action);
        }

        public void OnRemoved(Guid objId, Guid fileId)
        {
            Action action = () =>
            {
                IPipeline installer;
                if (!_installers.TryGetValue(objId, out installer))
                    return;
                installer.Uninstall();
                // Removed only after Uninstall returns, so if Uninstall throws, the entry remains.
                _installers.TryRemove(objId, out _);
            };
            Enqueue(action);
        }

        public void OnUpdated(Guid objId, Guid fileId)
        {
            Action action = () =>
            {
                var updater = PipelineFactory.CreateUpdater(new PipelineContext(_context, 
                                                                                _container, 
                                                                                _dialogService, 
                                                                                _extensionNotifier, 
                                                                                _exceptionListener,
                                                                                _restartClientCommand));
                var extensionSpecification = new ExtensionSpecification(objId, fileId);
                updater.Install(extensionSpecification);
                // Stored after Install, so an updater whose Install throws is not kept. An earlier
                // updater for the same id is replaced in the dictionary.
                _updaters[objId] = updater;
            };
            Enqueue(action);
        }

        public void Dispose()
        {
            try
            {
                _watchers.ForEach(w => w.Dispose());
                // ToList takes a snapshot of the values before each pipeline is disposed.
                _installers.Values.ToList().ForEach(x => x.Dispose());
                _updaters.Values.ToList().ForEach(x => x.Dispose());
            }
            finally
            {
                // The container is emptied and the thread stopped even if disposing a watcher or
                // pipeline throws.
                _container.RemoveAll();
                StopSessionThread();
            }
        }

        private void SetDevInstaller(string directory)
        {
            // Only files directly in the folder count, so a folder holding nothing but subfolders
            // gets no installer.
            if (!Directory.GetFiles(directory).Any())
                return;

            var id = Guid.NewGuid();
            var pipelineContext = new PipelineContext(_context, 
                                                      _container, 
                                                      _dialogService, 
                                                      _extensionNotifier,
                                                      _exceptionListener, 
                                                      _restartClientCommand);
            // No repository file is involved: the file id is Guid.Empty and the folder is passed
            // as InstalledFolder.
            var extensionSpecification = new ExtensionSpecification(id, Guid.Empty) { InstalledFolder = directory };
            var installer = PipelineFactory.CreateDevelopmentInstaller(pipelineContext);
            installer.Install(extensionSpecification);
            // Registered only after Install returns, unlike in OnAdded. From then on the folder
            // counts as installed for the OnInitialized sweep.
            _installers[id] = installer;
        }

        private void SetSystemInstaller(string directory)
        {
            if (!Directory.GetFiles(directory).Any())
                return;

            var id = Guid.NewGuid();
            var pipelineContext = new PipelineContext(_context, 
                                                      _container, 
                                                      _dialogService, 
                                                      _extensionNotifier,
                                                      _exceptionListener, 
                                                      _restartClientCommand);
            var extensionSpecification = new ExtensionSpecification(id, Guid.Empty) { InstalledFolder = directory };
            // Same steps as SetDevInstaller, except that the pipeline comes from
            // CreateSystemInstaller.
            var installer = PipelineFactory.CreateSystemInstaller(pipelineContext);
            installer.Install(extensionSpecification);
            _installers[id] = installer;
        }

        private void OnContainerChanged(object sender, EventArgs e)
        {
            // Re-raised with this session as sender, so subscribers see the service rather than
            // the container.
            _changedEvent.Raise(this, e);
        }
    }
}
