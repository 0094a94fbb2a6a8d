/*
 * Decides where a request to show an object goes. Extension handlers get the first chance, then a
 * tab, a mounted storage path, a download of an external file, the document behind an annotation,
 * or a chat lookup. Requests that arrive before `Initialize` has seen both the data service and
 * the repository ready are held in `_navigationQueue`. They are replayed on the UI thread by
 * `OnReinitialized`, which also clears the per-tab selection shelf and silences any pending chat
 * loader. Each loaded object first passes `CanShowObject`. Deleted or forbidden objects become
 * error dialogs, an available-for-me mount or a chat lookup through the nested
 * `NavigationChatItemLoader`. The static mount and error helpers are public and take all their
 * services as arguments, so they do not depend on instance state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Welletec.Pilot;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Controls.Tools;
using Welletec.Pilot.Client.Dialogs.ChatForObject;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.Client.TasksNext.Search;
using Welletec.Pilot.Client.TasksNext.TaskFilters.CommonSettings;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.PluginObjects.CrossDomainObjects;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Win32;
using PluginNavTargetType = Welletec.Pilot.SDK.Data.NavTargetType;
using INavigationRequestHandler = Welletec.Pilot.SDK.INavigationRequestHandler;
using Raw = Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Dialogs;
using DialogOptions = Welletec.Pilot.Controls.Dialogs.DialogService.DialogOptions;
using NavigationTarget = Welletec.Pilot.ProjectionsRepository.NavigationTarget;
using static Welletec.Pilot.Core.AccessCalculator;
using static Welletec.Pilot.Core.ImmutableExtensions;

namespace Welletec.Pilot.Client.Services
{
    /// <summary>
    /// The constructor only stores the context; `Initialize` must be called before navigation can
    /// leave the queue.
    /// </summary>
    internal class NavigationProvider : INavigationProvider, INavigation, INavigationProviderInitializer
    {
        private readonly IContextWrapper _context;
        private IConnectionListener _connectionListener;
        private IDialogService _dialogService;
        private ITabNavigationProvider _tabNavigationProvider;
        private INavigationCommandProvider _navigationCommandProvider;
        private IExtensionsObserver _extensionObserver;
        private IPilotStorage _pilotStorage;
        /// <summary>
        /// Set only inside `OnReinitialized` and never reset. While it is false, every
        /// `ShowObject(target, openNewTab)` call just queues its target.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Holds the most recent chat loader so that reinitialization can call `Clear` on it and
        /// stop it from reacting to late chat notifications.
        /// </summary>
        private NavigationChatItemLoader _chatLoader;
        private IDataInitializeService _initializeService;

        /// <summary>
        /// Targets requested before initialization, in arrival order. They are read and emptied
        /// only on the UI thread in `OnReinitialized`.
        /// </summary>
        private readonly List<NavigationTarget> _navigationQueue = new List<NavigationTarget>();
        /// <summary>
        /// One selection list per tab type. It lives until the next `ShelveSelection` for that type
        /// or until reinitialization clears the whole shelf.
        /// </summary>
        private readonly Dictionary<NavTargetType, List<Guid>> _sessionSelectionsShelf = new Dictionary<NavTargetType, List<Guid>>();
        private IViewModelContext _viewModelContext;
        /// <summary>
        /// A one-shot pair of target id and action. It is dropped as soon as navigation starts for
        /// any other id, and it is consumed only when the final type is `Object`.
        /// </summary>
        private Tuple<Guid, Action<NavigationTarget>> _customNavigationHandler;

        public NavigationProvider(IContextWrapper context)
        {
            _context = context ?? throw new ArgumentNullException("context");
        }

        /// <summary>
        /// `tabNavigationProvider`, `navigationCommandProvider` and `viewModelContext` are not
        /// null-checked. Tab calls use `?.`, so a null tab provider makes those navigations do
        /// nothing.
        /// </summary>
        public void Initialize(IDialogService dialogService, IConnectionListener connectionListener, ITabNavigationProvider tabNavigationProvider, IPilotStorage pilotStorage,
            INavigationCommandProvider navigationCommandProvider, IDataInitializeService initializeService, IExtensionsObserver extensionObserver,
            IViewModelContext viewModelContext)
        {
            _viewModelContext = viewModelContext;
            _extensionObserver = extensionObserver ?? throw new ArgumentNullException("extensionObserver");
            _connectionListener = connectionListener ?? throw new ArgumentNullException("connectionListener");
            _dialogService = dialogService ?? throw new ArgumentNullException("dialogService");
            _pilotStorage = pilotStorage ?? throw new ArgumentNullException("pilotStorage");
            _tabNavigationProvider = tabNavigationProvider;
            _navigationCommandProvider = navigationCommandProvider;
            _initializeService = initializeService ?? throw new ArgumentNullException("initializeService");

            // If data is already initialized, the queue is replayed right away. Otherwise replay
            // waits for the `Initialized` event and then, in `OnContextInitialized`, for the
            // repository as well.
            if (_initializeService.IsInitialized)
                OnReinitialized();
            else
                _initializeService.Initialized += OnContextInitialized;
        }

        public void ShelveSelection(NavTargetType tabType, List<Guid> selection)
        {
            // Stores the caller's list reference as is and replaces any earlier list for the same
            // tab type.
            _sessionSelectionsShelf[tabType] = selection;
        }

        public List<Guid> PullOutSelection(NavTargetType tabType)
        {
            List<Guid> selection;
            // The stored list stays on the shelf after it is read. When nothing was shelved, a
            // fresh empty list is returned rather than null.
            return _sessionSelectionsShelf.TryGetValue(tabType, out selection) ? selection : new List<Guid>();
        }

        public void AddCustomHandlerForNextNavigation(Guid targetId, Action<NavigationTarget> handler)
        {
            // Only one handler is kept; registering again replaces the previous id and action.
            _customNavigationHandler = new Tuple<Guid, Action<NavigationTarget>>(targetId, handler);
        }

        private void OnContextInitialized(object sender, EventArgs e)
        {
            // The handler is marshalled to the UI thread and unsubscribes itself, so the queue
            // replay is started at most once from this event.
            _dialogService.OnUiThreadAsync(
                () =>
                {
                    _initializeService.Initialized -= OnContextInitialized;
                    var repo = _context.GetRepository();
                    // If the repository is still loading, replay is deferred until its own
                    // `Initialized` event fires.
                    if (repo.IsInitialized)
                        OnReinitialized();
                    else
                        repo.Initialized += OnRepositoryInitialized;
                });
        }

        private void OnRepositoryInitialized(object sender, EventArgs e)
        {
            ((IProjectionsRepository)sender).Initialized -= OnRepositoryInitialized;
            OnReinitialized();
        }

        public void ShowObject(Guid objectId)
        {
            ShowObject(new NavigationTarget(objectId));
        }

        public void ShowObject(Guid objectId, bool openNewTab)
        {
            ShowObject(new NavigationTarget(objectId), openNewTab);
        }

        public void ShowObject(Guid objectId, DateTime version)
        {
            // The version is carried as `DateTime` ticks; storage navigation later turns ticks
            // above zero back into a date.
            ShowObject(new NavigationTarget(objectId, version.Ticks));
        }

        public void ShowObject(Guid objectId, DateTime version, object[] args)
        {
            // `Guid.Empty` fills the third constructor argument. The args may also carry a target
            // type that overrides the default.
            var target = new NavigationTarget(objectId, version.Ticks, Guid.Empty, args);
            if (TryGetNavTargetTypeFromArgs(args, out var navTargetType)) {
                target.Type = navTargetType;
            }

            ShowObject(target);
        }

        public void ShowObject(Guid objectId, DateTime version, Dictionary<string, string> parameters)
        {
            // The parameter dictionary goes into the target.
            // `HandleNavigationRequestByExtensionTaskAsync` later passes `target.Parameters` on to
            // extension handlers.
            var target = new NavigationTarget(objectId, version, parameters);
            ShowObject(target);
        }

        public void ShowObject(NavigationTarget target)
        {
            ShowObject(target, false);
        }

        /// <summary>
        /// Declared `async void`, so callers cannot await it, and control returns to them at the
        /// first await below.
        /// </summary>
        public async void ShowObject(NavigationTarget target, bool openNewTab)
        {
            // Queued targets are later replayed through the one-argument overload, so the
            // `openNewTab` value is not kept for them.
            if (!_isInitialized) {
                _navigationQueue.Add(target);
                return;
            }

            // A handler registered for another id is discarded. For example, after registering for
            // id A, navigating to B clears the handler, so a later navigation to A no longer uses
            // it.
            if (_customNavigationHandler?.Item1 != target.ObjectId)
                _customNavigationHandler = null;

            // Extension handlers run before the empty-target check, so they also see empty
            // targets.
            if (await TryHandleByExtensionsTaskAsync(target))
                return;

            IProjectionsRepository repository = _context.GetRepository();

            if (NavigationTarget.IsEmpty(target)) {
                _dialogService.ShowBaloon(Resources.UnbaleToNavigateBaloonCaption, Resources.UnableToNavigateNotExistedText, BalloonIcon.Info);
                return;
            }

            // New-tab targets go straight to the tab provider without loading the object.
            if (NavigationTarget.IsNewTab(target)) {
                _tabNavigationProvider?.ShowObjectOnTab(target);
                return;
            }

            // The first callback receives the loaded object. The second falls back to looking the
            // id up as a chat with `isOnline` false, so a miss shows the generic
            // unable-to-navigate text.
            ObjectsViewModel.LoadObject(repository, _connectionListener, _dialogService.UiThreadDispatcher, target.ObjectId,
                o =>
                    {
                        var navigationValidationResult = CanShowObject(o);
                        // Objects from another workspace, or ones the user cannot access, are
                        // tried as a chat instead. Here `isOnline` is true, so the loader
                        // tolerates one empty notification.
                        if (o.DataState == DataState.ParentIsOtherWorkspace || navigationValidationResult == NodeNavigationValidationResult.NoAccess) {
                            _chatLoader = NavigationChatItemLoader.Load(this, true, target.ObjectId, _dialogService.UiThreadDispatcher);
                            return;
                        }

                        // Only `Deleted` can reach this point, since `NoAccess` was handled above.
                        // The error wording depends on whether the object is a project file.
                        if (navigationValidationResult != NodeNavigationValidationResult.Ok) {
                            ShowNavigationError(_dialogService, navigationValidationResult,
                                                o.IsProjectFile() ? NavTargetType.PrjFile : NavTargetType.Object);
                            return;
                        }

                        if (o.IsExternalFile()) {
                            NavigateExternalFile(o);
                            return;
                        }

                        // Project items in the recycle bin skip mounting and fall through to the
                        // generic type selection below.
                        if (o.IsProjectFileOrFolder() && !o.IsInRecycleBin) {
                            NavigateStorageItem(target, o);
                            return;
                        }

                        // Tasks and workflows do not return here: after their type is adjusted
                        // they still go through the custom-handler check and on to the tab
                        // provider.
                        if (o.IsNextTask() || o.Type.IsWorkflowType()) {
                            NavigateNextTask(target, o);
                        }
                        else if (IsXpsAnnotationType(o.Type)) {
                            NavigateDocumentAnnotation(target, o, openNewTab);
                            return;
                        }
                        else {
                            // The type is filled in only when the caller left it as `None`. For
                            // example, a report with type `None` becomes `Report`, while a target
                            // that already has `Chat` keeps it.
                            target.Type =
                                target.Type == NavTargetType.None
                                    ? o.IsReport()
                                        ? NavTargetType.Report
                                        : o.IsWorkingDaysCalendarItem()
                                            ? NavTargetType.WorkingDaysCalendar
                                            : NavTargetType.Object
                                    : target.Type;
                        }

                        // The one-shot handler replaces tab display only for plain objects. A
                        // matching id with a `Workflow` or `Report` type keeps the handler and
                        // opens a tab as usual.
                        if (_customNavigationHandler?.Item1 == target.ObjectId) {
                            if (target.Type == NavTargetType.Object) {
                                _customNavigationHandler.Item2(target);
                                _customNavigationHandler = null;
                                return;
                            }
                        }

                        _tabNavigationProvider?.ShowObjectOnTab(target, openNewTab);
                    },
                () => { _chatLoader = NavigationChatItemLoader.Load(this, false, target.ObjectId, _dialogService.UiThreadDispatcher); },
                OperationPriority.Max);
        }

        private void NavigateNextTask(NavigationTarget target, IObject o)
        {
            // A chat request on a task becomes `TaskInFilters` if any saved task filter matches
            // it, and `NextTask` otherwise.
            if (target.Type == NavTargetType.Chat) {
                target.Type = CheckTaskInFilters(o) ? NavTargetType.TaskInFilters : NavTargetType.NextTask;
            }

            target.Type = target.Type == NavTargetType.None ? NavTargetType.Workflow : target.Type;
        }

        private void NavigateDocumentAnnotation(NavigationTarget target, IObject annotationObject, bool openNewTab)
        {
            // Version attributes are keys that contain "annotation" followed by more characters;
            // the bare key is excluded by the length check.
            const string annotation = "annotation";
            // Loads the annotation's parent folder in order to reach the document that owns it,
            // which is the folder's parent.
            ObjectsViewModel.LoadObject(
                _context.GetRepository(),
                _connectionListener,
                _dialogService.UiThreadDispatcher,
                annotationObject.Parent.Id,
                annotationsFolder =>
                {
                    var doc = annotationsFolder.Parent;
                    // Example: keys "annotation3" and "annotation12" give suffixes 3 and 12, so
                    // `lastVersion` is 12. A suffix that is not a number makes `long.Parse` throw.
                    var annotations = annotationObject.Attributes.Where(x => x.Key.Contains(annotation) && x.Key.Length > annotation.Length).ToList();
                    var lastVersion = annotations.Any()
                        ? annotations.Max(attr => long.Parse(attr.Key.Remove(0, annotation.Length)))
                        : -1;

                    // Only when no numbered keys exist does the largest entry of the
                    // "markups_version" array supply the version. If neither source is present,
                    // the version stays -1.
                    if (lastVersion == -1 && annotationObject.Attributes.TryGetValue("markups_version", out var markupsVersion) &&
                        markupsVersion.ArrayValue != null && markupsVersion.ArrayValue.Any()) {
                        lastVersion = markupsVersion.ArrayValue.Max(v => long.Parse(v));
                    }

                    // Opens the owning document at the found version. The annotation's id is
                    // passed as the third argument, and the type is forced to `Object`.
                    var docTarget = new NavigationTarget(doc.Id, lastVersion, target.ObjectId) { Type = NavTargetType.Object };

                    _tabNavigationProvider?.ShowObjectOnTab(docTarget, openNewTab);
                },
                null,
                OperationPriority.High);
        }

        private bool IsXpsAnnotationType(Raw.INType type)
        {
            // A type counts as an annotation when it is listed among the child types of the
            // "doc_remarksFolder" type.
            return _context.GetRepository().GetType("doc_remarksFolder").Children.Contains(type.Id);
        }

        private void NavigateStorageItem(NavigationTarget target, IObject o)
        {
            // A chat request on a storage item opens a standalone chats dialog instead of
            // mounting; the view model is disposed in the dialog's close callback.
            if (target.Type == NavTargetType.Chat) {
                _dialogService.OnUiThreadAsync(
                    () =>
                        {
                            var vm = new StorageObjectChatsViewModel(o.Source, _viewModelContext);
                            _dialogService.ShowStandaloneDialog(vm, DialogOptions.PureWindowDialogOptions, () => vm.Dispose());
                        });
                return;
            }

            // Versions of zero or less become `DateTime.MinValue`; any other value is read as
            // ticks, matching how the overloads above build targets.
            var versionDate = target.Version > 0
                              ? new DateTime(target.Version)
                              : DateTime.MinValue;
            // Starts the upward walk with an empty path, to which the object's own id is added
            // first.
            LoadFirstMountableAndMount(o, new List<Guid>(), _dialogService, _pilotStorage, _context.GetRepository(), _connectionListener, _context.GetAvailableForMeProvider(), versionDate);
        }

        private void NavigateExternalFile(IObject o)
        {
            // Only the first file of the current snapshot is offered; `First` throws if the
            // snapshot has no files.
            var file = o.ActualFileSnapshot.Files.First();
            var fileStreamOperation = _context.GetFileLoadOperationFactory().Create(file);
            // The completion handler is attached before `Start` so that a fast completion is not
            // missed.
            fileStreamOperation.Completed += (sender, args) =>
                {
                    using (var stream = args.GetStream())
                    {
                        // If the user cancels the save dialog, nothing is written, but the loaded
                        // stream is still disposed.
                        var saveFileDialog = new SaveFileDialog { FileName = file.Name };
                        var result = saveFileDialog.ShowDialog();
                        if (result.HasValue && result.Value)
                        {
                            using (var fileStream = File.Create(saveFileDialog.FileName))
                            {
                                // Rewinds so the copy starts from the first byte, whatever
                                // position the load left the stream at.
                                stream.Seek(0, SeekOrigin.Begin);
                                stream.CopyTo(fileStream);
                            }
                        }
                    }
                };
            fileStreamOperation.Start();
        }

        private bool CheckTaskInFilters(IObject obj)
        {
            // Common filters are tried first, then personal ones, and the first match returns
            // true. The boolean passed to `GetSearchRequest` is false for common filters and true
            // for personal ones.
            var filters = new TaskFiltersListSettings(null, _context.GetSettingsProvider(),
                Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures.DefaultSettingsFeatures.TasksFiltersFeatureKey);
            var searchContext = new NextTaskSearchExpressionContext(_context, _dialogService);
            var expressionFactory = new Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.NextTasksSearchExpressionFactory();

            foreach (var fltName in filters.CommonFiltersNames) {
                var value = filters.TryGetCommonFilterValue(fltName);
                // Trailing whitespace is trimmed from the stored filter text before it is parsed
                // into a search expression.
                ISearchExpression root = searchContext.ToLocalizedExpression(value.TrimEnd(), expressionFactory);
                var request = searchContext.GetSearchRequest(root, false);
                if (NextTaskFilterMatcher.IsMatch(request, obj)) return true;
            }

            foreach (var fltName in filters.PersonalFiltersNames) {
                var value = filters.TryGetPersonalFilterValue(fltName);
                ISearchExpression root = searchContext.ToLocalizedExpression(value.TrimEnd(), expressionFactory);
                var request = searchContext.GetSearchRequest(root, true);
                if (NextTaskFilterMatcher.IsMatch(request, obj)) return true;
            }

            return false;
        }

        /// <summary>
        /// Runs on the UI thread, the same thread that reads and writes the queue, the shelf and
        /// the chat loader.
        /// </summary>
        private void OnReinitialized()
        {
            _dialogService.OnUiThreadAsync(() =>
            {
                _sessionSelectionsShelf.Clear();
                // Marks any pending chat lookup as finished so that its later notifications cannot
                // open a tab or show an error.
                _chatLoader?.Clear();

                // The flag is set before replay so that replayed `ShowObject` calls proceed
                // instead of adding themselves back to the queue being iterated.
                _isInitialized = true;
                foreach (var navigationTarget in _navigationQueue)
                    ShowObject(navigationTarget);
                _navigationQueue.Clear();
            });
        }

        private async Task<bool> TryHandleByExtensionsTaskAsync(NavigationTarget target)
        {
            // The handlers are copied into a list and then awaited one after another in that
            // order. The first one that returns true stops the search.
            var handlers = _extensionObserver.GetService<INavigationRequestHandler>().ToList();
            foreach (var navigationHandler in handlers) {
                if (await HandleNavigationRequestByExtensionTaskAsync(navigationHandler, target))
                    return true;
            }

            return false;
        }

        private Task<bool> HandleNavigationRequestByExtensionTaskAsync(INavigationRequestHandler navigationHandler, NavigationTarget target)
        {
            // Each handler runs through `Task.Factory.StartNew`, so it may run off the calling
            // thread. The target is converted to the plugin type first.
            return Task.Factory.StartNew(
                () =>
                {
                    var pluginNavTarget = new PluginNavigationTarget(target.ObjectId, GetPluginNavTargetType(target.Type),
                                                                     target.Version, target.Parameters);
                    return navigationHandler.OnNavigationRequested(pluginNavTarget);
                });
        }

        /// <summary>
        /// Returns false for null args, or when neither enum type yields a value other than `None`.
        /// </summary>
        private static bool TryGetNavTargetTypeFromArgs(object[] args, out NavTargetType navTargetType)
        {
            navTargetType = NavTargetType.None;
            if( args == null) {
                return false;
            }
            // The first `NavTargetType` value in args decides. If that first value is `None`,
            // later ones are ignored and the plugin enum is tried instead.
            navTargetType = args.OfType<NavTargetType>().FirstOrDefault();
            if( navTargetType != NavTargetType.None) {
                return true;
            }
            // Example: args of {"x", PluginNavTargetType.Chat} contain no `NavTargetType`, so the
            // plugin value maps to `NavTargetType.Chat` and the method returns true.
            navTargetType = GetNavTargetTypeFromPlugin(args.OfType<PluginNavTargetType>().FirstOrDefault());
            if( navTargetType != NavTargetType.None) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A one-to-one mapping for the listed members. Any type not listed, such as
        /// `WorkingDaysCalendar`, throws `ArgumentOutOfRangeException`.
        /// </summary>
        private static PluginNavTargetType GetPluginNavTargetType(NavTargetType navTargetType)
        {
            switch (navTargetType)
            {
                case NavTargetType.None:
                    return PluginNavTargetType.None;
                case NavTargetType.Object:
                    return PluginNavTargetType.Object;
                case NavTargetType.Workflow:
                    return PluginNavTargetType.Workflow;
                case NavTargetType.PrjFile:
                    return PluginNavTargetType.PrjFile;
                case NavTargetType.Report:
                    return PluginNavTargetType.Report;
                case NavTargetType.NextTask:
                    return PluginNavTargetType.NextTask;
                case NavTargetType.SearchResult:
                    return PluginNavTargetType.SearchResult;
                case NavTargetType.Mail:
                    return PluginNavTargetType.Mail;
                case NavTargetType.Messenger:
                    return PluginNavTargetType.Messenger;
                case NavTargetType.Chat:
                    return PluginNavTargetType.Chat;
                case NavTargetType.TaskInFilters:
                    return PluginNavTargetType.TaskInFilters;
                default:
                    // The exception's parameter name is the enum type's name, not the value that
                    // failed.
                    throw new ArgumentOutOfRangeException(navTargetType.GetType().Name);
            }
        }

        /// <summary>
        /// The reverse of `GetPluginNavTargetType` for the same members; unlisted plugin values
        /// throw.
        /// </summary>
        private static NavTargetType GetNavTargetTypeFromPlugin(PluginNavTargetType navTargetType)
        {
            switch (navTargetType)
            {
                case PluginNavTargetType.None:
                    return NavTargetType.None;
                case PluginNavTargetType.Object:
                    return NavTargetType.Object;
                case PluginNavTargetType.Workflow:
                    return NavTargetType.Workflow;
                case PluginNavTargetType.PrjFile:
                    return NavTargetType.PrjFile;
                case PluginNavTargetType.Report:
                    return NavTargetType.Report;
                case PluginNavTargetType.NextTask:
                    return NavTargetType.NextTask;
                case PluginNavTargetType.SearchResult:
                    return NavTargetType.SearchResult;
                case PluginNavTargetType.Mail:
                    return NavTargetType.Mail;
                case PluginNavTargetType.Messenger:
                    return NavTargetType.Messenger;
                case PluginNavTargetType.Chat:
                    return NavTargetType.Chat;
                case PluginNavTargetType.TaskInFilters:
                    return NavTargetType.TaskInFilters;
                default:
                    throw new ArgumentOutOfRangeException(navTargetType.GetType().Name);
            }
        }

        /// <summary>
        /// Walks up the parents until it finds an object that can be mounted, adding each id to
        /// `pathToShow` in leaf-first order. Example: file F in folder D under mountable root R
        /// gives the path [F, D, R], and R is mounted with that path.
        /// </summary>
        public static void LoadFirstMountableAndMount(
            IObject obj,
            List<Guid> pathToShow,
            IDialogService dialogService,
            IPilotStorage pilotStorage,
            IProjectionsRepository repository,
            IConnectionListener connectionListener,
            IAvailableForMeProvider availableForMeProvider,
            DateTime version)
        {
            // The cast requires the object to be a `PObject`; any other `IObject` makes it throw.
            var pObject = (PObject)obj;
            pathToShow.Add(pObject.Id);
            var navValidationResult = CanShowObject(pObject);
            if (navValidationResult != NodeNavigationValidationResult.Ok)
            {
                // When the object or an ancestor is forbidden, the originally requested item (the
                // first id in the path) is mounted under the available-for-me folder instead.
                if (navValidationResult == NodeNavigationValidationResult.NoAccess && pathToShow.Any())
                {
                    // The balloon appears only when `AddProjectItemId` returns true; the mount
                    // happens either way.
                    if (availableForMeProvider.AddProjectItemId(pathToShow.First()))
                    {
                        dialogService.ShowBaloon(Resources.NavigationToChildWithSecretParentBalloonCaption, Resources.NavigationToChildWithSecretParentBalloonText, BalloonIcon.Info);
                    }
                    pilotStorage.Mount(AvailableForMeFolder.Id, MountTarget.AvailableForMeFolder, new List<Guid>{pathToShow.First()}, version);
                }
                else
                    ShowNavigationError(dialogService, navValidationResult, NavTargetType.PrjFile);
                return;
            }

            // ECM documents are mounted into the ECM library; other root-mountable types are
            // mounted into storage.
            if (obj.Type.IsMountableToDiskRoot() || obj.Type.IsEcmDocument())
            {
                pilotStorage.Mount(pObject.Id, obj.Type.IsEcmDocument() ? MountTarget.EcmLibrary : MountTarget.Storage, pathToShow, version);
                return;
            }

            // Reaching an object with no parent without finding a mountable one ends in an error.
            if (pObject.Parent == null)
            {
                dialogService.OnUiThreadAsync(
                    () =>
                    dialogService.ShowError(Resources.NoMountableParent, Resources.NavigationToFileContext));
                return;
            }

            // Loads the parent and calls this method again with the same path list, so the ids
            // keep accumulating across the recursion.
            ObjectsViewModel.LoadObject(repository, connectionListener, dialogService.UiThreadDispatcher, obj.Parent.Id,
                x => LoadFirstMountableAndMount(x, pathToShow, dialogService, pilotStorage, repository, connectionListener, availableForMeProvider, version),
                null,
                OperationPriority.High);
        }

        /// <summary>
        /// Deletion is checked first, so an object that is both deleted and forbidden reports
        /// `Deleted`.
        /// </summary>
        public static NodeNavigationValidationResult CanShowObject(IObject o)
        {
            if (o.Source.IsDeleted())
            {
                return NodeNavigationValidationResult.Deleted;
            }

            if (o.Source.IsForbidden())
            {
                return NodeNavigationValidationResult.NoAccess;
            }

            return NodeNavigationValidationResult.Ok;
        }

        /// <summary>
        /// The context text depends only on the target type. Any reason other than `Deleted` or
        /// `NoAccess` leaves the message empty, but the error is still shown.
        /// </summary>
        public static void ShowNavigationError(IDialogService dialogService, NodeNavigationValidationResult reason, NavTargetType targetType)
        {
            var context = targetType == NavTargetType.PrjFile ? Resources.NavigationToFileContext : Resources.NavigationToObjectContext;
            var message = string.Empty;
            switch (reason) {
                case NodeNavigationValidationResult.Deleted:
                    message = targetType == NavTargetType.PrjFile ? Resources.UnableToShowFileDeleted : Resources.UnableToShowObjectDeleted;
                    break;
                case NodeNavigationValidationResult.NoAccess:
                    message = targetType == NavTargetType.PrjFile ? Resources.UnableToShowFileSecret : Resources.UnableToShowObjectSecret;
                    break;
            }

            ShowNavigationError(dialogService, message, context);
        }

        public static void ShowNavigationError(IDialogService dialogService, string message, string context)
        {
            // The error dialog is always shown through the UI thread.
            dialogService.OnUiThreadAsync(() => dialogService.ShowError(message, context));
        }

        /// <summary>
        /// Resolves an id as a chat. The request is issued when the loader is constructed, and
        /// `Notify` may be called more than once for it.
        /// </summary>
        private class NavigationChatItemLoader : IResultListener<INChatInfo>, IDispatchingListener
        {
            private readonly IContextThreadDispatcher _dispatcher;
            private readonly NavigationProvider _navigationProvider;
            private readonly bool _isOnline;
            private readonly Guid _id;
            /// <summary>
            /// Null means nothing has been seen yet, false means one online notification had no
            /// match, and true means the lookup is finished.
            /// </summary>
            private bool? _loaded;

            public static NavigationChatItemLoader Load(NavigationProvider navigationProvider, bool isOnline, Guid id, IContextThreadDispatcher dispatcher)
            {
                return new NavigationChatItemLoader(navigationProvider, isOnline, id, dispatcher);
            }

            private NavigationChatItemLoader(NavigationProvider navigationProvider, bool isOnline, Guid id, IContextThreadDispatcher dispatcher)
            {
                _dispatcher = dispatcher;
                _navigationProvider = navigationProvider;
                _isOnline = isOnline;
                _id = id;
                navigationProvider._context.GetRepository().LoadChat(_id, this);
            }

            /// <summary>
            /// The dispatcher supplied by `ShowObject`, which is the dialog service's UI thread
            /// dispatcher.
            /// </summary>
            public IContextThreadDispatcher Dispatcher
            {
                get { return _dispatcher; }
            }

            public void Notify(IEnumerable<INChatInfo> messages, LoadResultKind loadResultKind)
            {
                if (_loaded == true) {
                    return;
                }

                // A notification counts as a hit only when it contains a chat whose id equals the
                // requested object id.
                var chatInfo = messages.FirstOrDefault(x => x.Chat.Id == _id);
                if (chatInfo != null)
                {
                    _loaded = true;
                    // In the overlay feature set the chat command is executed; otherwise the id is
                    // opened on a tab as a `NextTask`.
                    if (_navigationProvider._context.GetClientFeatures() == ClientFeatures.Overlay) {
                        _navigationProvider._navigationCommandProvider.ExecuteChatNavigationCommand(chatInfo.Chat.Id);
                    }
                    else {
                        var navigationTarget = new NavigationTarget(_id) { Type = NavTargetType.NextTask };
                        _navigationProvider._tabNavigationProvider?.ShowObjectOnTab(navigationTarget);
                    }

                    return;
                }

                // Online lookups tolerate one notification without a match. Offline lookups, or a
                // second miss, fall through to the error.
                if (_isOnline && !_loaded.HasValue)
                {
                    _loaded = false;
                    return;
                }

                // Example: offline with no match shows the generic text at once; online shows the
                // not-existed text on the second miss.
                var reasonText = _isOnline ? Resources.UnableToNavigateNotExistedText : Resources.UnableToNavigateText;
                ShowNavigationError(_navigationProvider._dialogService, reasonText, Resources.UnbaleToNavigateBaloonCaption);
            }

            public void Clear()
            {
                // Marks the lookup as finished so that any further notifications are ignored.
                _loaded = true;
            }
        }
    }
}
