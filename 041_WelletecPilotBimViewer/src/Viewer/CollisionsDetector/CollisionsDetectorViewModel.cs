/*
 * Drives the collision-detection journal sidebar. It lists journals and folders through the
 * inherited browser logic, starts and cancels server-side clash detection runs, opens one
 * journal's details view and builds reports for the selected journals. Run and cancel follow the
 * same pattern: first ask the BIM server for its version with a 3-second timeout, then either call
 * the journals service for each selected journal or mark every selected journal Failed with the
 * ping error. One toolbar button and one context menu entry switch between the run and cancel
 * commands, depending on whether the selected journal is in progress. The open details view model
 * is kept in JournalDetails and receives item updates, version invalidations and unloads until
 * CloseJournalDetails disposes it.
 */
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Controls.ToolbarItems;
using Welletec.Pilot.BimViewer.Controls.Dialogs;
using Welletec.Pilot.BimViewer.Converters;
using Welletec.Pilot.BimViewer.Controls.Tools.ContextMenu;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Data.AsyncServices;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using Welletec.Pilot.BimViewer.Viewer.BrowserControl;
using Welletec.Pilot.BimViewer.Viewer.CollisionsDetector.JournalDetails;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Pilot.BimViewer.Viewer.Versions.BimObjectVersions;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;
using IDataObject = Welletec.Pilot.SDK.IDataObject;
using Welletec.Pilot.SDK.Data;
using Welletec.Pilot.SDK.Menu;
using Welletec.Prism.Commands;
using Welletec.Pilot.BimUtils;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchSetsTab;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Security;
using Welletec.Pilot.BimViewer.Tools;
using Newtonsoft.Json;
using Welletec.Pilot.Theme.Tools;
using JournalState = Welletec.Pilot.BimConverters.Core.ServerOperations.ServerOperationStatus;
using ITransitionManager = Welletec.Pilot.SDK.ITransitionManager;
using Constants = Welletec.Pilot.BimConverters.Core.Constants;
using LayoutHelper = Welletec.Pilot.VisualElements.Tools.LayoutHelper;
using Welletec.Pilot.Bim.SDK.ModelTab.SidebarTab;

namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector
{
    /// <summary>
    /// Browser sidebar for clash-detection journals, built on BrowserSideBarViewModel. The
    /// constructor must call InitCommands before InitToolbar, because the toolbar binds the command
    /// fields and would otherwise receive nulls.
    /// </summary>
    public class CollisionsDetectorViewModel : BrowserSideBarViewModel, ICollisionsDetectorViewModel
    {
        /// <summary>
        /// Cache of each model part's actual version, keyed by model part id. Only non-null results
        /// are stored, and InvalidateVersions clears it.
        /// </summary>
        private readonly Dictionary<Guid, DateTime> _modelPartsActualVersions = new Dictionary<Guid, DateTime>();
        private readonly ICollisionsJournalsService _collisionsJournalsService;
        private readonly ITransitionManager _transitionManager;
        private readonly ISearchSetTabNavigationService _searchSetTabNavigationService;
        private readonly ITabServiceProvider _tabServiceProvider;
        private readonly IUpdateDataService _updateDataService;
        private readonly ISecurityService _securityService;
        private readonly IMainViewModel _mainViewmodel;
        private ToolbarMenuButtonItem _buildReportForJournalButton;
        /// <summary>
        /// Shared toolbar button whose command is swapped between _runValidationCommand and
        /// _cancelValidationCommand by SetRunButton and SetCancelButton.
        /// </summary>
        private ToolbarButtonItem _runCancelToolbarButton;
        private DelegateCommand<Guid?> _buildReportForJournalCommand;
        private DelegateCommand _closeJournalDetailsCommand;
        private DelegateCommand _editJournalCommand;
        private DelegateCommand _runValidationCommand;
        private DelegateCommand _cancelValidationCommand;
        private bool _isInDetails;

        /// <summary>
        /// Its token is passed to every cancel request sent from CancelValidation.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        public CollisionsDetectorViewModel(
            IObjectsRepository repository,
            IObjectModifier objectModifier,
            Uri connectionString,
            IUpdateDataService updateDataService,
            ISecurityService securityService,
            IMainViewModel mainViewmodel,
            IDialogService dialogService,
            ITabServiceProvider tabServiceProvider,
            ICollisionsJournalsService collisionsJournalsService,
            ITransitionManager transitionManager,
            ISearchSetTabNavigationService searchSetTabNavigationService,
            IFileProvider fileProvider)
            : base(repository, dialogService, objectModifier, updateDataService, connectionString,
                Resources.CollisionsDetectorHeader, SidebarTabIds.CollisionsDetectorTab, fileProvider)
        {
            _transitionManager = transitionManager;
            _searchSetTabNavigationService = searchSetTabNavigationService;
            _updateDataService = updateDataService;
            _securityService = securityService;
            _mainViewmodel = mainViewmodel;
            _tabServiceProvider = tabServiceProvider;
            _collisionsJournalsService = collisionsJournalsService;
            // Commands must exist before InitToolbar runs, since the toolbar items take them as
            // their commands.
            InitCommands();
            InitToolbar();

            // The journal type resolved here is what GetAvailableReports matches report source
            // types against. It is read only when the report submenu opens, so setting it after
            // InitToolbar is enough.
            _itemType = _repository.GetType("bim_clashDetectionJournal");
            _folderType = _repository.GetType("bim_modelCheckerJournalsFolder");
        }

        /// <summary>
        /// Opening a journal reuses the inherited open-selected-item command, which ends in
        /// NavigateToSelectedItem.
        /// </summary>
        public ICommand FallIntoJournalCommand => _openSelectedItemCommand;

        public ICommand CloseJournalDetailsCommand => _closeJournalDetailsCommand;

        public ICommand EditJournalCommand => _editJournalCommand;

        public ICommand BuildReportForJournalCommand => _buildReportForJournalCommand;

        public ICommand RunValidationCommand => _runValidationCommand;

        public ICommand CancelValidationCommand => _cancelValidationCommand;

        /// <summary>
        /// Builds a new command on every property read. It acts only on the single SelectedItem and
        /// starts detection with empty left and right search set lists, unlike RunValidation, which
        /// passes the journal's own search sets.
        /// </summary>
        public ICommand RunValidationToTestErrorCommand => new DelegateCommand(
            async () =>
            {
                JournalDetails?.DiscardHighlightCollisions();
                var selected = SelectedItem as JournalItem;

                // With nothing selected, the online branch still calls RunValidationCore with
                // null, which returns at once.
                if (selected != null)
                {
                    selected.Error = null;
                }

                var (isOnline, error) = await PingServerIsOnline();

                if (isOnline)
                {
                    await RunValidationCore(selected, new List<Guid>(), new List<Guid>());
                }
                else
                {
                    // This branch marks the selected journal, if any, as failed while the server
                    // is offline.
                    if (selected != null)
                    {
                        selected.Error = error;
                        selected.State = JournalState.Failed;
                    }
                }
            });

        /// <summary>
        /// Plain auto-property with no change notification, so every method that replaces it raises
        /// NotifyOfPropertyChange for JournalDetails itself.
        /// </summary>
        public JournalDetailsViewModel JournalDetails { get; set; }

        /// <summary>
        /// True while a journal's details view is shown instead of the list. The setter always
        /// raises change notification, even when the value is unchanged.
        /// </summary>
        public bool IsInDetails
        {
            get { return _isInDetails; }
            set
            {
                _isInDetails = value;
                NotifyOfPropertyChange(nameof(IsInDetails));
            }
        }

        /// <summary>
        /// Recomputed from the service on every read, ordered by creation time from oldest to
        /// newest, and projected to id/display-name keys.
        /// </summary>
        public List<BimModelPartKey> ModelParts => _collisionsJournalsService.GetModelParts()
            .OrderBy(x => x.Created)
            .Select(x => new BimModelPartKey(x.Id, x.DisplayName))
            .ToList();

        /// <summary>
        /// Returns the inherited set itself rather than a copy, so any change a caller makes is
        /// seen by this view model.
        /// </summary>
        public HashSet<Guid> GetUnloadedParts()
        {
            return _unloadedParts;
        }

        private void EditJournal()
        {
            var journal = SelectedItem as JournalItem;
            EditJournal(journal);
        }

        public void EditJournal(JournalItem journal)
        {
            ShowJournalSettings(journal, false);
        }

        /// <summary>
        /// async void command handler. Journals are started one after another, and each detection
        /// request is awaited before the next journal is started. Exceptions from a single start
        /// are handled inside RunValidationCore.
        /// </summary>
        public async void RunValidation()
        {
            var selectedJournals = SelectedItems.OfType<JournalItem>();
            // Clears any collision highlighting in the open details view before a new run can
            // change its results.
            JournalDetails?.DiscardHighlightCollisions();
            bool isOnline; string error;
            (isOnline, error) = await PingServerIsOnline();
            if (isOnline)
            {
                foreach (var selectedJournal in selectedJournals)
                {
                    selectedJournal.Error = null;
                    // RunValidationCore writes the state and operation id to the journal it is
                    // given.
                    await RunValidationCore(selectedJournal,
                        selectedJournal.LeftSearchSets.Keys.ToList(),
                        selectedJournal.RightSearchSets.Keys.ToList());
                    // Flips the shared button to Cancel, but only if this journal is still the
                    // selected item.
                    SetCancelButton(selectedJournal.Id.Value);
                }

                // Run after all journals are started, so run and cancel enablement reflect the new
                // in-progress states.
                InvalidateCommands();
            }
            else
            {
                // When the server is offline, every selected journal is marked Failed with the
                // same ping error text.
                foreach (var selectedJournal in selectedJournals)
                {
                    selectedJournal.State = JournalState.Failed;
                    selectedJournal.Error = error;
                }
            }
        }

        /// <summary>
        /// Points the shared run/cancel button at the cancel command. Ids that do not match the
        /// current selection are ignored, so a run on a journal that is no longer selected leaves
        /// the button as it is.
        /// </summary>
        public void SetCancelButton(Guid selectedItemId)
        {
            if (SelectedItem == null)
            {
                return;
            }

            if (selectedItemId == SelectedItem.Id)
            {
                _runCancelToolbarButton?.WithCommand(_cancelValidationCommand);
            }
        }

        /// <summary>
        /// Counterpart of SetCancelButton. It restores the run command only for the currently
        /// selected journal, and does nothing when nothing is selected.
        /// </summary>
        public void SetRunButton(Guid selectedItemId)
        {
            if (SelectedItem == null)
            {
                return;
            }

            if (selectedItemId == SelectedItem.Id)
            {
                _runCancelToolbarButton?.WithCommand(_runValidationCommand);
            }
        }

        /// <summary>
        /// Same server ping as PingServerIsOnline, but on failure it writes the Failed state and a
        /// formatted error straight onto the given journal. Any exception from the version request
        /// or its timeout wrapper counts as the server being unreachable.
        /// </summary>
        public async Task<bool> CheckServerIsAlive(JournalItem journal)
        {
            try
            {
                await GetServerVersionAsync().WithTimeout(TimeSpan.FromSeconds(3));
                return true;
            }
            catch (Exception ex)
            {
                journal.State = JournalState.Failed;
                journal.Error = string.Format(Resources.ComponentRequestException, Resources.BimServerComponentName, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns true with a null error when the version request completes within 3 seconds.
        /// Otherwise it returns false with the exception message formatted into the component error
        /// resource. The first tuple element is true when the server answered.
        /// </summary>
        private async Task<(bool isServerOffline, string pingServerError)> PingServerIsOnline()
        {
            try
            {
                await GetServerVersionAsync().WithTimeout(TimeSpan.FromSeconds(3));
                string error = null;
                return (true, error);
            }
            catch (Exception ex)
            {
                string error = string.Format(Resources.ComponentRequestException, Resources.BimServerComponentName, ex.Message);
                return (false, error);
            }
        }

        /// <summary>
        /// Both server helpers reach the BIM operations manager through the repository's server
        /// command proxy, using the BIM server name constant.
        /// </summary>
        private Task<string> GetServerVersionAsync()
        {
            return _repository.GetServerCommandProxy<IBimOperationsManager>(Constants.BimServerName).GetVersion();
        }

        private Task<ServerOperation> GetServerOperationAsync(Guid operationId)
        {
            return _repository.GetServerCommandProxy<IBimOperationsManager>(Constants.BimServerName).GetOperation(operationId);
        }

        private async Task RunValidationCore(JournalItem selectedJournal, List<Guid> leftSearchSet, List<Guid> rightSearchSet)
        {
            // Skips the run when no journal is given or its source is null. No error is shown in
            // that case.
            var journalSource = selectedJournal?.Source;
            if (journalSource == null)
            {
                return;
            }
            try
            {
                // The state becomes Queued before the server call, so the item shows as in
                // progress and its run and edit commands are disabled during the await.
                selectedJournal.State = JournalState.Queued;
                // The returned operation id is stored on the journal, and CancelValidation later
                // uses it to cancel the run.
                selectedJournal.DetectionServerOperationId = await _collisionsJournalsService
                    .DetectCollisionsAsync(journalSource.Id, leftSearchSet, rightSearchSet);
            }
            catch (Exception)
            {
                // Any failure is swallowed. The item is passed its source object through Update,
                // and no error text is set here.
                selectedJournal.Update(journalSource);
            }
        }

        /// <summary>
        /// Requires a non-empty selection made up only of journals that the user may edit and that
        /// are not in progress. A single folder in the selection disables the command.
        /// </summary>
        public bool CanRunValidation()
        {
            return SelectedItems.Any() &&
                   SelectedItems.All(x => x is JournalItem && _securityService.HasAccess(((JournalItem)x).Source, AccessLevel.Edit) &&
                                                              !((JournalItem)x).IsInProgressState);
        }

        /// <summary>
        /// async void command handler that mirrors RunValidation. Journals are cancelled one at a
        /// time, each with its own try block, so one failed cancel does not stop the rest.
        /// </summary>
        public async void CancelValidation()
        {
            var selectedJournals = SelectedItems.OfType<JournalItem>();
            bool isOnline; string error;
            (isOnline, error) = await PingServerIsOnline();
            if (isOnline)
            {
                foreach (var selectedJournal in selectedJournals)
                {
                    try
                    {
                        selectedJournal.Error = null;
                        // Canceling is set before the request. This makes CanCancelValidation
                        // reject a second cancel of the same journal while this one is pending.
                        selectedJournal.State = JournalState.Canceling;
                        await ProcessingServerCommands.CancelTask(_repository, selectedJournal.DetectionServerOperationId,
                            _cancellationTokenSource.Token);
                    }
                    catch (Exception)
                    {
                        // On failure the item is passed its source object through Update and then
                        // forced to Failed.
                        selectedJournal.Update(selectedJournal.Source);
                        selectedJournal.State = JournalState.Failed;
                    }
                    finally
                    {
                        // Runs for each journal whether or not the cancel request threw, so the
                        // service records Cancelled even after the item was set to Failed above.
                        _collisionsJournalsService.SetJournalState(selectedJournal.Id.Value, JournalState.Cancelled);
                    }
                }
            }
            else
            {
                foreach (var selectedJournal in selectedJournals)
                {
                    selectedJournal.Error = error;
                    selectedJournal.State = JournalState.Failed;
                }
            }
        }

        /// <summary>
        /// Requires every selected item to be an editable journal that is in progress and not
        /// already Canceling. An empty selection returns false.
        /// </summary>
        private bool CanCancelValidation() => SelectedItems.Any() && SelectedItems.All(
            x => x is JournalItem && _securityService.HasAccess(((JournalItem)x).Source, AccessLevel.Edit) &&
                 ((JournalItem)x).IsInProgressState && ((JournalItem)x).State != JournalState.Canceling);

        /// <summary>
        /// Opens the journal settings editor in a non-modal window, so the call returns before the
        /// user finishes. newJournal defaults to true, and EditJournal passes false. The main view
        /// model must have a coordination model id.
        /// </summary>
        public void ShowJournalSettings(JournalItem journalItem, bool newJournal = true)
        {
            var model = new JournalSettingsViewModel(
                journalItem , _mainViewmodel.CoordinationModel.CoordinationModelId.Value, _dialogService,
                _repository, _collisionsJournalsService, _searchSetTabNavigationService, newJournal);

            // The window size is 600 x 455 by default and cannot be resized below 400 x 405.
            var window = new BimPureWindow()
            {
                Title = model.ToString(),
                Width = 600,
                MinWidth = 400,
                Height = 455,
                MinHeight = 405,
                Content = model,
                ResizeMode = ResizeMode.CanResizeWithGrip,
                ShowInTaskbar = true,
                Owner = LayoutHelper.GetOwnerWindow(),
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Resources =
                {
                    MergedDictionaries =
                    {
                        new SharedResourceDictionary
                        {
                            // Merges the collision detector templates into the window so the
                            // settings view model set as Content can be rendered.
                            Source =
                                new Uri(
                                    "/Welletec.Pilot.Desktop;component/041/Viewer/CollisionsDetector/CollisionsDetectorTemplates.xaml",
                                    UriKind.RelativeOrAbsolute)
                        }
                    }
                }
            };
            window.Show();
        }

        /// <summary>
        /// Editing needs exactly one selected journal that is not in progress and that the service
        /// reports as editable.
        /// </summary>
        private bool CanEditJournal()
        {
            return SelectedItem is JournalItem journal
                && SelectedItems.Count() == 1
                && journal != null
                && !journal.IsInProgressState
                && _collisionsJournalsService.HasRightsToEditJournal(journal.Id.Value);
        }

        /// <summary>
        /// Called from a report submenu entry, with the report id as the parameter. Journals still
        /// in progress are left out without notice. With an empty selection, the report is shown
        /// with an empty id array.
        /// </summary>
        private void BuildReportForJournal(Guid? reportId)
        {
            if (!reportId.HasValue)
            {
                return;
            }

            var ids = SelectedItems.OfType<JournalItem>()
                .Where(x => !x.IsInProgressState)
                .Select(x => (object)x.Id).ToArray();
            _tabServiceProvider.ShowElement(reportId.Value, DateTime.MinValue, ids);
        }

        /// <summary>
        /// Lists reports whose source types include the journal type name, sorted by name in
        /// natural order. If the journal type was not resolved, the list is empty.
        /// </summary>
        public List<IReportItem> GetAvailableReports()
        {
            string selectedJournalsType = _itemType?.Name;
            return selectedJournalsType == null
                ? new List<IReportItem>()
                : _repository.GetReportItems().ToList().Where(x => x.SourceTypesNames.Contains(selectedJournalsType))
                    .OrderBy(x => x.Name, new NaturalComparer()).ToList();
        }

        /// <summary>
        /// All returns true on an empty selection, so the report button stays enabled when nothing
        /// is selected. Any folder or in-progress journal in the selection disables it.
        /// </summary>
        public bool CanBuildReportForJournal()
        {
            return SelectedItems.All(x => x is JournalItem && !((JournalItem)x).IsInProgressState );
        }

        /// <summary>
        /// Disposes the details view model before dropping it and asks the service to clean up its
        /// single mesh. The change is then announced, because JournalDetails does not raise
        /// notifications itself.
        /// </summary>
        private void CloseJournalDetails()
        {
            IsInDetails = false;

            if (JournalDetails != null)
            {
                JournalDetails.Dispose();
                JournalDetails = null;
            }

            _collisionsJournalsService.CleanSingleMesh();
            NotifyOfPropertyChange(nameof(JournalDetails));
        }

        /// <summary>
        /// Cuts titles longer than 40 characters to their first 40 plus "...". A 50-character name
        /// becomes 43 characters, and a 40-character name is kept whole.
        /// </summary>
        private string ShortenDisplayTitle(string title)
        {
            return title.Length > 40
                ? $"{title.Substring(0, 40)}..."
                : title;
        }

        /// <summary>
        /// Rebuilds the whole toolbar. Sort, create, run/cancel, edit, report, copy-link,
        /// copy/paste, sharing and delete groups are added in that order.
        /// </summary>
        protected void InitToolbar()
        {
            ToolbarItems.Clear();
            IToolbarBuilder builder = new ToolbarBuilder(ToolbarItems);

            InitSortToolbar(ref builder);
            InitCreateToolbar(ref builder);
            builder.AddSeparator();

            // The button starts with the run command. OnSelectedItemChanged later swaps it
            // depending on the selected journal's state.
            _runCancelToolbarButton = (ToolbarButtonItem)builder.AddButtonItem("miRunOrCancelValidation")
                .WithCommand(_runValidationCommand).WithShowCaption(false);

            builder.AddButtonItem("miEditJournal").WithCommand(_editJournalCommand).WithShowCaption(false);

            // The report menu button is built only once. On later rebuilds the same instance is
            // added back, so its SubmenuRequested handler stays attached exactly once.
            if (_buildReportForJournalButton == null)
            {
                _buildReportForJournalButton = (ToolbarMenuButtonItem)builder.AddMenuItem("tbiBuildReportForJorunal");
                _buildReportForJournalButton
                    .WithHeader(Resources.CollisionsJournalBuildReport)
                    .WithIcon(Welletec.Pilot.Theme.Icons.Instance.ReportsIcon)
                    .WithShowCaption(false)
                    .WithIsEnabled(CanBuildReportForJournal());

                // The submenu is rebuilt each time it opens, so it lists the reports available at
                // that moment. Each entry passes its report id to _buildReportForJournalCommand.
                _buildReportForJournalButton.SubmenuRequested += (s, a) =>
                {
                    foreach (var reportItem in GetAvailableReports())
                    {
                        a.Builder.AddButtonItem("tbiBuildReportForJournal" + reportItem.Name.GetXamlName())
                            .WithHeader(reportItem.Name)
                            .WithCommand(_buildReportForJournalCommand)
                            .WithCommandParameter(reportItem.Id)
                            .WithIcon(ByteImageConverter.Convert(reportItem.Type.SvgIcon));
                    }
                };
            }
            else
            {
                ToolbarItems.Add(_buildReportForJournalButton);
            }

            InitCopyLinkToolbar(ref builder);
            builder.AddSeparator();
            InitCopyPastToolbar(ref builder);
            builder.AddSeparator();
            InitSharingToolbar(ref builder);
            InitDeleteToolbar(ref builder);
        }

        public override ImageSource CreateMenuIcon => Controls.Themes.Icons.Instance.AddNewJournalIcon;

        public override List<string> GetSortingProperties()
        {
            return new List<string> { "Date", "Name", "UserName" };
        }

        /// <summary>
        /// Names the journal attributes for the base class to ignore: detection progress, detection
        /// state, detection operation id and issue count.
        /// </summary>
        public override HashSet<string> GetAttributesToIgnore()
        {
            return new HashSet<string>
            {
                "issuesDetectionProcessProgress",
                "issuesDetectionProcessState",
                "issuesDetectionOperationId",
                "issuesCount"
            };
        }

        /// <summary>
        /// When the updated object is the journal open in details, it is forwarded to the details
        /// view first, and then the base class updates the list.
        /// </summary>
        public override void OnItemUpdated(IDataObject dataObject)
        {
            if (JournalDetails != null && JournalDetails.Journal.Id == dataObject.Id)
            {
                JournalDetails.OnJournalUpdated(dataObject);
            }

            base.OnItemUpdated(dataObject);
        }

        /// <summary>
        /// Removing the journal that is open in details closes and disposes its details view.
        /// </summary>
        public override void OnItemRemoved(IDataObject dataObject)
        {
            if (JournalDetails != null && JournalDetails.Journal.Id == dataObject.Id)
            {
                CloseJournalDetails();
            }
        }

        /// <summary>
        /// For a single selected journal, the shared button shows cancel when the journal is in
        /// progress and run otherwise. A multi-selection leaves the button's command as it was.
        /// </summary>
        public override void OnSelectedItemChanged()
        {
            base.OnSelectedItemChanged();

            if (SelectedItems.Count() == 1 && SelectedItem is JournalItem selected)
            {
                if (selected.IsInProgressState)
                {
                    SetCancelButton(selected.Id.Value);
                }
                else
                {
                    SetRunButton(selected.Id.Value);
                }
            }

            InvalidateCommands();
        }

        /// <summary>
        /// Refreshes enablement of every command in this class. The report button is a menu item
        /// without a command, so its enabled flag is set directly from CanBuildReportForJournal.
        /// </summary>
        public override void InvalidateCommands()
        {
            base.InvalidateCommands();
            _buildReportForJournalCommand.RaiseCanExecuteChanged();
            _closeJournalDetailsCommand.RaiseCanExecuteChanged();
            _editJournalCommand.RaiseCanExecuteChanged();
            _buildReportForJournalButton.WithIsEnabled(CanBuildReportForJournal());
            _runValidationCommand.RaiseCanExecuteChanged();
            _cancelValidationCommand.RaiseCanExecuteChanged();
        }

        protected override void InitCommands()
        {
            base.InitCommands();
            _editJournalCommand = new DelegateCommand(EditJournal, CanEditJournal)
            {
                Icon = Welletec.Pilot.Theme.Icons.Instance.EditIcon,
                Caption = Resources.EditJournal
            };
            // The report and close-details commands have no can-execute predicate. Report
            // availability is controlled through the menu button's enabled flag instead.
            _buildReportForJournalCommand = new DelegateCommand<Guid?>(BuildReportForJournal);
            _closeJournalDetailsCommand = new DelegateCommand(CloseJournalDetails);
            _runValidationCommand = new DelegateCommand(RunValidation, CanRunValidation)
            {
                Caption = Resources.RunValidation,
                Icon = Welletec.Pilot.Theme.Icons.Instance.PlayIcon
            };
            _cancelValidationCommand = new DelegateCommand(CancelValidation, CanCancelValidation)
            {
                Caption = Resources.CancelValidation,
                Icon = Welletec.Pilot.Theme.Icons.Instance.StopIcon
            };
        }

        /// <summary>
        /// For a single selected journal, adds either run or cancel under the same item id, which
        /// depends on the journal's state, then edit and a separator before the inherited menu
        /// items.
        /// </summary>
        public override void InitContextMenu(IContextMenuBuilder contextMenu)
        {
            if (SelectedItems.Count() == 1 && SelectedItem is JournalItem selected)
            {
                if (selected.IsInProgressState)
                {
                    contextMenu.AddItem("miRunOrCancelValidation").WithCommand(_cancelValidationCommand);
                }
                else
                {
                    contextMenu.AddItem("miRunOrCancelValidation").WithCommand(_runValidationCommand);
                }
                contextMenu.AddItem("miEditJournal").WithCommand(_editJournalCommand);
                contextMenu.AddSeparator();
            }

            base.InitContextMenu(contextMenu);
        }

        protected override IBrowserItem CreateItem(IDataObject source) => new JournalItem(source, _repository, this, this);

        /// <summary>
        /// Builds an unsaved journal with a fresh id, the default name, empty left and right search
        /// sets and the current directory as parent, then opens it in the settings window. Unlike
        /// folder creation, nothing is written through the service here.
        /// </summary>
        protected override (Guid, bool) CreateNewItemCore()
        {
            var id = Guid.NewGuid();
            JournalItem journal = new JournalItem(_repository, this)
            {
                Name = GetItemDefaultName(),
                Id = id,
                ParentId = _currentDirectory.Id,
                LeftSearchSets = new Dictionary<Guid, IDataObject>(),
                RightSearchSets = new Dictionary<Guid, IDataObject>()
            };
            ShowJournalSettings(journal);
            return (id, false);
        }

        /// <summary>
        /// Creates the folder through the service at once in the current directory, under the
        /// default folder name.
        /// </summary>
        protected override (Guid, bool) CreateNewFolderCore()
        {
            var id = Guid.NewGuid();
            _collisionsJournalsService.CreateJournalFolder(_currentDirectory, id, GetFolderDefaultName());
            return (id, true);
        }

        /// <summary>
        /// No journals or folders can be created until the root directory is known. After that,
        /// creation rights are checked against the root.
        /// </summary>
        protected override bool CanCreateItem()
        {
            if (_rootDirectory == null)
            {
                return false;
            }

            return _collisionsJournalsService.HasRightsToCreateJournals(_rootDirectory.Id);
        }

        /// <summary>
        /// Asks for confirmation before deleting through the service. A single item is named in the
        /// message, and several are counted. Items without a name are shown as user name and short
        /// date-time, and line breaks are replaced by spaces.
        /// </summary>
        protected override void DeleteItem()
        {
            if (!CanDelete())
            {
                return;
            }

            var displayJournalNames = SelectedItems
                .Select(x => (!string.IsNullOrEmpty(x.Name)
                        ? (ShortenDisplayTitle(x.Name))
                        : $"{x.UserName} - {x.Date:g}")
                    .Replace(Environment.NewLine, " "))
                .ToList();


            string confirmation = displayJournalNames.Count == 1
                ? string.Format(Resources.DeleteJournalConfirmationFormatString, displayJournalNames[0])
                : string.Format(Resources.DeleteMultipleJournalsConfirmationFormatString,
                    displayJournalNames.Count);

            var confirmed = _dialogService.AskDeleteConfirmation(confirmation);
            // Anything other than an explicit true from the dialog stops the deletion.
            if (confirmed != true)
            {
                return;
            }

            _collisionsJournalsService.DeleteJournals(SelectedItems.Select(x => (Guid)x.Id).ToList());
        }

        /// <summary>
        /// Deleting needs a non-empty selection, no journal in progress and create rights on the
        /// root. Folders in the selection do not affect the in-progress check.
        /// </summary>
        protected override bool CanDelete()
        {
            return SelectedItems?.Any() == true
                   && SelectedItems.OfType<JournalItem>().All(x => !x.IsInProgressState)
                   && CanCreateItem();
        }

        /// <summary>
        /// Allows inline renaming only for a single selected item with edit rights, and only while
        /// no rename is already in progress.
        /// </summary>
        protected override bool CanEdit()
        {
            return Items != null && SelectedItems != null && SelectedItems.Count() == 1 && _collisionsJournalsService != null
                                 && SelectedItem != null
                                 && _collisionsJournalsService.HasRightsToEditJournal((Guid)SelectedItem.Id)
                                 && !IsEditing;
        }

        /// <summary>
        /// Renames only in single-selection mode. IsEditing is cleared before the base save, the
        /// new name is sent to the service, and the view is refreshed so sorting and filtering take
        /// the new name into account.
        /// </summary>
        protected override void SaveChanges()
        {
            if (SelectedItem == null || SelectedItems.Count() > 1)
            {
                return;
            }

            IsEditing = false;
            base.SaveChanges();

            _collisionsJournalsService.EditName(SelectedItem.Name, (Guid)SelectedItem.Id);
            ItemsSource.View.Refresh();
        }

        /// <summary>
        /// Opens the details view for a journal. The item must be a JournalItem.
        /// </summary>
        protected override void NavigateToSelectedItem(IBrowserItem item)
        {
            var journalItem = item as JournalItem;

            // A journal not already failed and without an error gets a server ping that is started
            // but not awaited. If the server is unreachable, that ping marks the journal Failed
            // later.
            if (journalItem.State != JournalState.Failed && string.IsNullOrEmpty(journalItem.Error))
            {
                journalItem.Error = null;
                CheckServerIsAlive(journalItem);
            }

            SelectedItem = item;
            IsInDetails = true;
            JournalDetails = new JournalDetailsViewModel(journalItem, _repository, _updateDataService, _securityService,
                _mainViewmodel, _dialogService, this, _collisionsJournalsService, _transitionManager);

            // Raised manually because the JournalDetails auto-property does not notify.
            NotifyOfPropertyChange(nameof(JournalDetails));
        }

        /// <summary>
        /// Hands the resolved root directory to the journals service once the base class has it.
        /// </summary>
        protected override void OnRootDirectoryInitialized()
        {
            _collisionsJournalsService.SetRootCollisionJournalFolder(_rootDirectory);
        }

        /// <summary>
        /// Returns the cached version when present. Otherwise it asks the service and caches only a
        /// non-null result, so parts without a version are queried again on every call.
        /// </summary>
        public DateTime? GetModelPartActualVersion(Guid modelPartId)
        {
            if (_modelPartsActualVersions.TryGetValue(modelPartId, out var version))
            {
                return version;
            }

            var actualVersion = _collisionsJournalsService.GetModelPartActualVersion(modelPartId);
            if (actualVersion.HasValue)
            {
                _modelPartsActualVersions[modelPartId] = actualVersion.Value;
            }

            return actualVersion;
        }

        /// <summary>
        /// Gathers each model part's version in a sorted set and returns the last, which is the
        /// latest. Null sorts before any date, so it is returned only when no part has a version or
        /// there are no parts. Example: with null, an earlier version A and a later version B, the
        /// result is B.
        /// </summary>
        public DateTime? GetCoordinationModelActualVersion()
        {
            SortedSet<DateTime?> actualVerisonsSortedSet = new SortedSet<DateTime?>();
            var modelParts = ModelParts.ToList();
            foreach (var modelPart in modelParts)
            {
                actualVerisonsSortedSet.Add(GetModelPartActualVersion(modelPart.ModelPartId));
            }

            return actualVerisonsSortedSet.LastOrDefault();
        }

        /// <summary>
        /// Clears the version cache, has each journal recompute its outdated flag, and reloads the
        /// issues shown in the open details view.
        /// </summary>
        public override void InvalidateVersions(IReadOnlyList<FileVersion> versions, bool refresh = true, List<Guid> modelPartContext = null)
        {
            _modelPartsActualVersions.Clear();
            foreach (var item in Items.OfType<JournalItem>().ToList())
            {
                item.InvalidateIsOutdated();
            }
            JournalDetails?.ReloadIssuesAsync(true);
        }

        /// <summary>
        /// After the base handling, any open details view reloads its issues so collisions with the
        /// unloaded part are refreshed.
        /// </summary>
        public override void OnModelPartUnloaded(IModelPartInfo modelPartInfo, List<Guid> remarks)
        {
            base.OnModelPartUnloaded(modelPartInfo, remarks);
            JournalDetails?.ReloadIssuesAsync(true);
        }
    }
}
