/*
 * Lets one document tab take part in comparisons. When the render view model creates its context
 * menu, it adds the compare section. When the user picks a previous version or another document,
 * it writes its mode flags to the compare manager, ends any running comparison across all tabs,
 * marks this tab as comparing, adds a fresh comparable render and asks the tab provider to open
 * the counterpart tab. The tab registers with the provider only on its first document load, and if
 * the manager is waiting for a document then, this tab joins that comparison. SetHistory feeds the
 * previous-versions list, and Clear detaches everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Controls.ObjContextMenu.MenuItems;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DocumentComparer;
using Welletec.Pilot.DocumentComparer.Compare;
using Welletec.Pilot.DocumentComparer.OverlayEngine;
using Welletec.Pilot.DocumentComparer.UI;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.XpsRender.Adorners;
using Welletec.Pilot.XpsRender.Compare;
using Welletec.Pilot.XpsRender.Viewer;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using DialogOptions = Welletec.Pilot.Controls.Dialogs.DialogService.DialogOptions;

namespace Welletec.Pilot.Client.Compare
{
    internal class ModelComparator : IModelComparator, IComparablePreviewModel
    {
        #region Constants

        /// <summary>
        /// Number of newest versions listed directly in the submenu; older ones are reached through
        /// the "more" item. With 5 eligible snapshots, 3 are listed and the more item reports 2.
        /// </summary>
        private const int MIN_MORE_VERSIONS_COUNT = 3;

        #endregion

        #region Properties

        public event EventHandler ExitFromCompareEventHandler;

        public ICompareManager CompareManager;

        /// <summary>
        /// Local copy of the mode flags, seeded from the manager settings. Menu toggles change only
        /// this copy, and PrepareForComparision copies it back into the settings.
        /// </summary>
        private readonly ICompareMode _compareModeContext;

        //Required for immediately updates after document loading.
        public bool IsLoaded { get; set; }

        private readonly IComparableTabProvider _tabProviderProvider;

        private readonly IXpsRenderViewModel _renderViewModel;

        private readonly IDialogService _dialogService;

        private readonly ITab _tab;

        /// <summary>
        /// Submenu from the latest menu build; ShowMoreVersions appends to it, so it is only
        /// meaningful after BuildCompareWithContextMenu has built the compare-with branch.
        /// </summary>
        private IContextMenuBuilder _subMenuBuilder;

        /// <summary>
        /// Becomes true once the older versions have been appended, which disables the more command
        /// so they are not added twice; every menu build resets it.
        /// </summary>
        private bool _moreClicked;

        private readonly DelegateCommand _commandShowMoreVersions;

        public IComparableRender ComparableRender { get; private set; }

        public bool InCompare { get; set; }

        public ICommand CommandChooseDocumentForCompare { get; set; }

        public ICommand CommandCompareWithPreviousVersion { get; }

        public ICommand CommandShowMoreVersions { get { return _commandShowMoreVersions; } }

        public ICommand CommandExitFromCompareMode { get; }

        public ICommand CommandToggleCompareMode { get; }

        public ICommand CommandToggleOverlayDiffSensitivity { get; }

        /// <summary>
        /// Set by SetHistory and reset to Guid.Empty by ClearHistory; the empty id hides the
        /// previous-versions section.
        /// </summary>
        private Guid DocumentId { get; set; }

        private IEnumerable<FileSnapshotViewModel> FileSnapshots { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Subscribes to the render view model's events at once, so Clear must run to detach this
        /// instance from them.
        /// </summary>
        public ModelComparator(ITab tab, ICompareManager compareManager, IComparableTabProvider providerProvider, IXpsRenderViewModel renderViewModel, IDialogService dialogService)
        {
            CompareManager = compareManager;
            _tabProviderProvider = providerProvider;
            _renderViewModel = renderViewModel;
            _dialogService = dialogService;
            _tab = tab;
            _compareModeContext = new CompareMode {
                IsText = CompareManager.Settings.IsText,
                IsOverlay = CompareManager.Settings.IsOverlay,
                IsManual = CompareManager.Settings.IsManual,
                IsByPages = CompareManager.Settings.IsByPages
            };

            CommandChooseDocumentForCompare = new DelegateCommand(ChooseDocumentForCompare) { Caption = Resources.ChooseDocumentForCompare };
            CommandCompareWithPreviousVersion = new DelegateCommand<FileSnapshotViewModel>(CompareWithPreviousVersion);
            _commandShowMoreVersions = new DelegateCommand(ShowMoreVersions, () => !_moreClicked);
            CommandExitFromCompareMode = new DelegateCommand(ExitFromCompareMode);
            CommandToggleCompareMode = new DelegateCommand<CompareModeMenuItem>(ToggleCompareMode) { Caption = Resources.CompareMode };
            CommandToggleOverlayDiffSensitivity = new DelegateCommand<DiffSensitivity?>(ToggleOverlayDiffSensitivity);

            SubscribeInternalEvents();
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Disposes any earlier adapter so each comparator keeps one live render. The document
        /// adorner layer is shared by the difference drawer and the cross drawer, and the two
        /// scrollbar layers go to the difference drawer only.
        /// </summary>
        public IComparableRender CreateComparableRender()
        {
            ComparableRender?.Dispose();
            var selectedAdorner = _renderViewModel.GetAdornerLayer(AdornerLayerType.Document);
            var searchAdorner = _renderViewModel.GetAdornerLayer(AdornerLayerType.VerticalScrollbar);
            var pagesAdorner = _renderViewModel.GetAdornerLayer(AdornerLayerType.HorizontalScrollbar);

            var differenceDrawer = new DifferenceDrawer(selectedAdorner, searchAdorner, pagesAdorner);
            return ComparableRender = new ComparableRenderAdapter(_renderViewModel, differenceDrawer, new CompareCrossDrawer(selectedAdorner), _dialogService.UiThreadDispatcher);

        }

        /// <summary>
        /// Adds nothing while the manager is busy with a comparison this tab is not in. A comparing
        /// tab gets the sensitivity options (overlay mode only) and an exit item. Any other tab
        /// gets the compare-with submenu, enabled through CanCompareDocument, with the mode toggle,
        /// the document picker and the previous versions. _moreClicked is reset first so each new
        /// menu can show the more item again.
        /// </summary>
        public void BuildCompareWithContextMenu(IContextMenuBuilder builder, Guid documentId)
        {
            _moreClicked = false;
            if (CompareManager.IsBusy && !InCompare)
                return;

            builder.AddSeparator();
            if (InCompare)
            {
                if (CompareManager.Settings.IsOverlay)
                {
                    var sensitivityMenu = builder.AddItem("miOverlaySensitivity").WithHeader(Resources.DiffSensitivity)
                        .CreateSubMenu(null);
                    // The stored sensitivity decides which one of the three checkable items
                    // appears checked.
                    var diffLevel = DiffOptionsProvider.GetSensitivity();
                    sensitivityMenu.AddCheckableItem("miToleranceSoft").WithIsChecked(diffLevel == DiffSensitivity.Soft)
                        .WithHeader(Resources.DiffSensitivityLow)
                        .WithCommand(CommandToggleOverlayDiffSensitivity)
                        .WithCommandParameter(DiffSensitivity.Soft);
                    sensitivityMenu.AddCheckableItem("miToleranceMedium").WithIsChecked(diffLevel == DiffSensitivity.Medium)
                        .WithHeader(Resources.DiffSensitivityMedium)
                        .WithCommand(CommandToggleOverlayDiffSensitivity)
                        .WithCommandParameter(DiffSensitivity.Medium);
                    sensitivityMenu.AddCheckableItem("miToleranceStrict").WithIsChecked(diffLevel == DiffSensitivity.Strict)
                        .WithHeader(Resources.DiffSensitivityHigh)
                        .WithCommand(CommandToggleOverlayDiffSensitivity)
                        .WithCommandParameter(DiffSensitivity.Strict);
                }
                builder.AddItem("miDisableComparisionMode")
                    .WithHeader(Resources.MenuItemDisableComparisionMode)
                    .WithCommand(CommandExitFromCompareMode);
            }
            else
            {
                _subMenuBuilder = builder.AddItem("miCompareWith")
                    .WithHeader(Resources.MenuItemCompareWith)
                    .WithIcon(Icons.Instance.CompareWithIcon)
                    .WithIsEnabled(CanCompareDocument(documentId))
                    .CreateSubMenu(null);
                _subMenuBuilder.AddCompareToggleItem("miCompareMode")
                    .WithCompareMode(_compareModeContext.IsOverlay, _compareModeContext.IsText,
                        _compareModeContext.IsManual, _compareModeContext.IsByPages)
                    .WithIsAutoEnabled(_renderViewModel.ClientFeatures != ClientFeatures.Mobile)
                    .WithCommand(CommandToggleCompareMode);
                _subMenuBuilder.AddSeparator();
                _subMenuBuilder.AddItem("miChooseDocumentForCompare")
                    .WithCommand(CommandChooseDocumentForCompare);

                if (FileSnapshots != null)
                {
                    // The versions section needs at least two snapshots holding an XPS/PDF-like
                    // file, plus a known document id; with only one there is nothing earlier to
                    // compare against.
                    if(FileSnapshots.Count(s => s.Files.Any(file => FileExtensionHelper.IsXpsOrPdfAlike(file.Name))) > 1
                    && DocumentId != Guid.Empty)
                    {
                        _subMenuBuilder.AddSeparator();
                        _subMenuBuilder.AddItem("miPreviousVersions")
                            .WithHeaderObject(new GroupHeaderMenuItem(Resources.PreviousVersions))
                            .WithIsEnabled(false);
                        // Sorted newest first, so index 0 is the latest eligible snapshot;
                        // ShowMoreVersions rebuilds the same sequence so its indices continue from
                        // here.
                        var sortedFileSnapshots = FileSnapshots.Where(s => s.Files.Any(file => FileExtensionHelper.IsXpsOrPdfAlike(file.Name))).OrderByDescending(f => f.DateUtc);
                        var versionsCount = sortedFileSnapshots.Count();
                        for (var i = 0; i < versionsCount && i < MIN_MORE_VERSIONS_COUNT; i++)
                        {
                            var versionSnap = sortedFileSnapshots.ElementAt(i);
                            _subMenuBuilder.AddVersionableItem($"miCompareWithHistory{i}")
                                .WithCreatedDate(versionSnap.Date.ToString(FileSnapshotViewModel.SnapshotDateFormat))
                                .WithCreator(versionSnap.Creator)
                                .WithReason(!String.IsNullOrEmpty(versionSnap.Reason) ? versionSnap.Reason : "<->")
                                .WithIsEnabled(!versionSnap.IsChecked)
                                .WithCommand(CommandCompareWithPreviousVersion)
                                .WithCommandParameter(versionSnap);
                        }
                        // With 5 eligible snapshots, the header is formatted with 5 - 3 = 2.
                        if (versionsCount > MIN_MORE_VERSIONS_COUNT)
                        {
                            _subMenuBuilder.AddMoreItem("miMore")
                                .WithHeader(string.Format(Resources.ShowMoreFormat, versionsCount - MIN_MORE_VERSIONS_COUNT))
                                .WithCommand(CommandShowMoreVersions)
                                .BindVisibleToEnabled();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only for the document whose history this comparator holds, once the view has loaded
        /// and its render strategy supports comparison. After ClearHistory the stored id is
        /// Guid.Empty, so only Guid.Empty matches.
        /// </summary>
        public bool CanCompareDocument(Guid documentId)
        {
            return DocumentId == documentId &&
                    _renderViewModel.IsLoaded &&
                    _renderViewModel.Context.Strategy.SupportsCompare;
        }

        /// <summary>
        /// Registration with the tab provider; SetComparingForTab and ActivateTabRelativelyAnother
        /// look this comparator up and throw if it is missing.
        /// </summary>
        public void Load()
        {
            _tabProviderProvider.AddTab(this, _tab);
        }

        /// <summary>
        /// When closing, the comparison ends for every tab; otherwise only this render leaves it.
        /// The tab is then unregistered and the render disposed, though ComparableRender keeps
        /// referring to it.
        /// </summary>
        public void Clear(bool isClose = false)
        {
            UnsubscribeInternalEvents();
            if (isClose)
                ExitFromCompareMode();
            else if (CompareManager.IsInCompare(ComparableRender))
                CompareManager.RemoveFromCompare(ComparableRender);
            _tabProviderProvider.RemoveTab(this);

            ComparableRender?.Dispose();
        }

        /// <summary>
        /// The provider calls this on every registered comparator; the guard raises the exit event
        /// only for those that were comparing.
        /// </summary>
        public void OnExitCompareMode()
        {
            if (!InCompare)
                return;
            InCompare = false;
            ExitFromCompareEventHandler?.Invoke(this, EventArgs.Empty);
        }

        public void SetHistory(IObject currentDisplayedObject, IVersionableObjectNodeViewModel selectedObject)
        {
            FileSnapshots = selectedObject.FileSnapshots;
            DocumentId = currentDisplayedObject.Id;
        }

        public void ClearHistory()
        {
            FileSnapshots = null;
            DocumentId = Guid.Empty;
        }
        #endregion

        #region Private methods

        private void SubscribeInternalEvents()
        {
            _renderViewModel.OnDocumentLoaded += OnDocumentLoaded;
            _renderViewModel.OnDocumentShown += OnDocumentShown;
            _renderViewModel.OnMenuCreated += XpsRenderViewModelOnMenuCreated;
        }

        private void UnsubscribeInternalEvents()
        {
            _renderViewModel.OnDocumentLoaded -= OnDocumentLoaded;
            _renderViewModel.OnDocumentShown -= OnDocumentShown;
            _renderViewModel.OnMenuCreated -= XpsRenderViewModelOnMenuCreated;
        }

        /// <summary>
        /// Rebuilds the compare section each time the viewer creates its menu, using the id stored
        /// by SetHistory.
        /// </summary>
        void XpsRenderViewModelOnMenuCreated(object sender, MenuOpenedEventArgs eventArgs)
        {
            BuildCompareWithContextMenu(eventArgs.ContextMenuBuilder, DocumentId);
        }

        /// <summary>
        /// Copies the chosen flags. If manual, text and overlay are all off, manual is forced on in
        /// both the item and the local copy, so one of them stays selected; by-pages alone does not
        /// count. SavePreferences runs even for a null item, and it saves the manager settings,
        /// which take the local flags only in PrepareForComparision.
        /// </summary>
        void ToggleCompareMode(CompareModeMenuItem item)
        {
            if (item != null)
            {
                _compareModeContext.IsOverlay = item.IsOverlay;
                _compareModeContext.IsManual = item.IsManual;
                _compareModeContext.IsText = item.IsText;
                _compareModeContext.IsByPages = item.IsByPages;

                if (!_compareModeContext.IsManual
                    && !_compareModeContext.IsText
                    && !_compareModeContext.IsOverlay)
                {
                    item.IsManual = true;
                    _compareModeContext.IsManual = true;
                }
            }
            CompareManager.SavePreferences();
        }

        /// <summary>
        /// A null parameter falls back to Medium. The running comparison is restarted so it uses
        /// the new level.
        /// </summary>
        void ToggleOverlayDiffSensitivity(DiffSensitivity? sensitivity)
        {
            DiffOptionsProvider.SetSensitivity(sensitivity ?? DiffSensitivity.Medium);
            _renderViewModel.RestartCompare();
        }

        /// <summary>
        /// Acts only when this render is in the comparison or no render exists yet; otherwise
        /// another tab's running comparison is left alone.
        /// </summary>
        private void ExitFromCompareMode()
        {
            if (CompareManager.IsInCompare(ComparableRender) || ComparableRender == null)
            {
                CompareManager.ExitFromCompareMode();
                _tabProviderProvider.CancelComparingForAllTabs();
                return;
            }
        }

        /// <summary>
        /// Appends snapshots from index 3 onwards, with ids miCompareWithHistory3 and up, to the
        /// submenu from the last build. It then disables the more command, and because that item's
        /// visibility is bound to enablement, the item hides.
        /// </summary>
        private void ShowMoreVersions()
        {
            var sortedFileSnapshots = FileSnapshots.Where(s => s.Files.Any(file => FileExtensionHelper.IsXpsOrPdfAlike(file.Name))).OrderByDescending(f => f.DateUtc);
            var versionsCount = sortedFileSnapshots.Count();
            for (var i = MIN_MORE_VERSIONS_COUNT; i < versionsCount; i++)
            {
                var versionSnap = sortedFileSnapshots.ElementAt(i);
                _subMenuBuilder.AddVersionableItem($"miCompareWithHistory{i}")
                    .WithCreatedDate(versionSnap.Date.ToString(FileSnapshotViewModel.SnapshotDateFormat))
                    .WithCreator(versionSnap.Creator)
                    .WithReason(!String.IsNullOrEmpty(versionSnap.Reason) ? versionSnap.Reason : "<->")
                    .WithIsEnabled(!versionSnap.IsChecked)
                    .WithCommand(CommandCompareWithPreviousVersion)
                    .WithCommandParameter(versionSnap);
            }
            _moreClicked = true;
            _commandShowMoreVersions.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Order matters. CancelComparingForAllTabs calls OnExitCompareMode on this tab too,
        /// clearing InCompare and its tab flag. So this tab is marked comparing, and InCompare set,
        /// only after that reset; done earlier, the reset would undo it. SetComparingForTab throws
        /// if Load has not registered this tab yet. The viewer is returned to page 1 first.
        /// </summary>
        void PrepareForComparision()
        {
            CompareManager.Settings.IsOverlay = _compareModeContext.IsOverlay;
            CompareManager.Settings.IsManual = _compareModeContext.IsManual;
            CompareManager.Settings.IsText = _compareModeContext.IsText;
            CompareManager.Settings.IsByPages = _compareModeContext.IsByPages;
            CompareManager.SavePreferences();
            
            CompareManager.ExitFromCompareMode();
            _tabProviderProvider.CancelComparingForAllTabs();
            _renderViewModel.DocumentViewer.GoToPage(1);
            _renderViewModel.DocumentViewer.ViewPageNumber = 1;
            _tabProviderProvider.SetComparingForTab(this);
            InCompare = true;
            CompareManager.Settings.IsEnabled = true;
        }

        /// <summary>
        /// Changes are secured before the state switch. The counterpart tab opens the same document
        /// at the snapshot's UTC date.
        /// </summary>
        void CompareWithPreviousVersion(FileSnapshotViewModel filesSnapshot)
        {
            _renderViewModel.PreventChangesLost();
            PrepareForComparision();

            CompareManager.AddToCompare(CreateComparableRender());
            _tabProviderProvider.CreateNewTab(new Tuple<Guid, DateTime?>(DocumentId, filesSnapshot.DateUtc));
        }

        /// <summary>
        /// Cancelling or selecting nothing returns before any compare state changes. Only the first
        /// selection is used, and it is cast to a versionable node.
        /// </summary>
        void ChooseDocumentForCompare()
        {
            _renderViewModel.PreventChangesLost();
            var options = new DialogOptions(Resources.ProjectsExplorerTitle,
                Resources.SelectString, false);
            var resultSelected = _dialogService.ShowObjectsExplorerDialog(CanAddDocument, Resources.SelectString, options, true);
            var selected = resultSelected.FirstOrDefault();
            if (selected == null)
                return;

            PrepareForComparision();
            CompareManager.AddToCompare(CreateComparableRender());

            var selectedObj = (IVersionableObjectNodeViewModel)selected;
            // The counterpart is identified by the selected object's id and the creation time of
            // its actual snapshot.
            _tabProviderProvider.CreateNewTab(new Tuple<Guid, DateTime?>(selectedObj.StorageItem.Id, selectedObj.CurrentVersionedObject.ActualFileSnapshot.Created));
        }

        /// <summary>
        /// Shows of the document reach the render only while this tab is comparing.
        /// </summary>
        void OnDocumentShown(object sender, EventArgs eventArgs)
        {
            if (InCompare)
            {
                ComparableRender?.OnDocumentShown();
            }
        }

        /// <summary>
        /// Handles only the first load: it registers the tab, then unsubscribes itself. If the
        /// manager is waiting for a document, this tab joins directly without
        /// PrepareForComparision, so other tabs are not reset.
        /// </summary>
        void OnDocumentLoaded(object sender, EventArgs e)
        {
            Load();
            IsLoaded = true;
            _renderViewModel.OnDocumentLoaded -= OnDocumentLoaded;
            if (!CompareManager.WaitingForDocument())
            {
                return;
            }
            _renderViewModel.DocumentViewer.GoToPage(1);
            _renderViewModel.DocumentViewer.ViewPageNumber = 1;
            InCompare = true;
            _tabProviderProvider.SetComparingForTab(this);
            CompareManager.AddToCompare(CreateComparableRender());
        }

        /// <summary>
        /// The first value is true when any selected object's actual snapshot holds an XPS/PDF-like
        /// file. The message is set only when none does but some selected type has files. A
        /// selection whose types have no files gives (false, null).
        /// </summary>
        System.Threading.Tasks.Task<Tuple<bool, string>> CanAddDocument(IEnumerable<IObject> selectedObjects)
        {
            var selectedObjectsList = selectedObjects as IList<IObject> ?? selectedObjects.ToList();
            var tooltipDisabled = selectedObjectsList.Any(x => x.ActualFileSnapshot.Files.Any(file => FileExtensionHelper.IsXpsOrPdfAlike(file.Name)));
            var containsAddedFile = !tooltipDisabled && selectedObjectsList.Any(x => x.Type.HasFiles);
            return System.Threading.Tasks.Task.FromResult(new Tuple<bool, string>(tooltipDisabled, containsAddedFile ? Resources.NoXpsFilesInChosenElements : null));
        }
        #endregion
    }
}
