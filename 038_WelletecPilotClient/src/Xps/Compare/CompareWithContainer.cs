/*
 * Drives document comparison from toolbar and context menus. It exposes commands that toggle
 * compare mode flags, pick a document in an explorer dialog, and compare with a chosen version.
 * SetComparableVariables must run first, because the commands use the compare manager, the mode
 * flags, the tab provider and the comparable model, which are all null until then. A comparison
 * waits on a pool thread until the comparable model has loaded. Then, on the UI thread, it copies
 * the mode flags into the manager's settings, cancels comparing on every tab, adds the render and
 * opens a tab for the chosen version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DocumentComparer.Compare;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Compare;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.Controls.ObjContextMenu.MenuItems;
using DialogOptions = Welletec.Pilot.Controls.Dialogs.DialogService.DialogOptions;
using Welletec.Pilot.XpsRender.Compare;

namespace Welletec.Pilot.Client.Xps.Compare
{
    public class CompareWithContainer
    {
        private ICompareManager _compareManager;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// A working copy of the mode flags: ToggleCompareMode edits it, and PrepareForComparision
        /// copies it into the manager's settings.
        /// </summary>
        private ICompareMode _compareModeContext;
        private IComparableTabProvider _tabProvider;
        private IModelComparator _comparable;

        public CompareWithContainer(IDialogService dialogService)
        {
            _dialogService = dialogService;
            CommandToggleCompareMode = new DelegateCommand<CompareModeMenuItem>(ToggleCompareMode) { Caption = Properties.Resources.CompareMode };
            CommandChooseDocumentForCompare = new DelegateCommand(ChooseDocumentForCompare) { Caption = Properties.Resources.ChooseDocumentForCompare };
            CommandCompareWithPreviousVersion = new DelegateCommand<Tuple<Guid, DateTime>>(CompareWithDoc);
        }

        public ICommand CommandToggleCompareMode { get; }
        public ICommand CommandChooseDocumentForCompare { get; set; }
        public ICommand CommandCompareWithPreviousVersion { get; }

        /// <summary>
        /// A null item only saves preferences. The manager's settings are not touched here; they
        /// receive these flags in PrepareForComparision.
        /// </summary>
        private void ToggleCompareMode(CompareModeMenuItem item)
        {
            if (item != null)
            {
                _compareModeContext.IsManual = item.IsManual;
                _compareModeContext.IsText = item.IsText;
                _compareModeContext.IsByPages = item.IsByPages;
                _compareModeContext.IsOverlay = item.IsOverlay;

                // IsByPages alone is not a mode, so an item with only IsByPages set is forced to
                // manual on both the item and the context.
                if (!_compareModeContext.IsManual && !_compareModeContext.IsText && !_compareModeContext.IsOverlay)
                {
                    item.IsManual = true;
                    _compareModeContext.IsManual = true;
                }
            }
            _compareManager.SavePreferences();
        }

        private void ChooseDocumentForCompare()
        {
            var options = new DialogOptions(Properties.Resources.ProjectsExplorerTitle, Properties.Resources.SelectString, false);
            // CanAddDocument decides which selections the dialog accepts; only the first selected
            // object is used.
            var result = _dialogService.ShowObjectsExplorerDialog(
                    x => CanAddDocument(x),
                    Properties.Resources.SelectString,
                    options, true)
                    .FirstOrDefault();

            if (result == null) return;

            var selectedObj = (IObjectNodeViewModel)result;
            // The current file snapshot's creation time serves as the version key passed on to
            // CompareWithDoc.
            CompareWithDoc(new Tuple<Guid, System.DateTime>(selectedObj.StorageItem.Id, selectedObj.StorageItem.ActualFileSnapshot.Created));
        }

        private void PrepareForComparision()
        {
            // Order matters: flags are copied and saved, and the current comparison is exited
            // before the tabs are reset and this model is marked as comparing; the settings are
            // enabled last.
            _compareManager.Settings.IsManual = _compareModeContext.IsManual;
            _compareManager.Settings.IsText = _compareModeContext.IsText;
            _compareManager.Settings.IsByPages = _compareModeContext.IsByPages;
            _compareManager.Settings.IsOverlay = _compareModeContext.IsOverlay;

            _compareManager.SavePreferences();
            _compareManager.ExitFromCompareMode();

            _tabProvider.CancelComparingForAllTabs();
            _tabProvider.SetComparingForTab(_comparable);
            _comparable.InCompare = true;
            _compareManager.Settings.IsEnabled = true;
        }

        private Task<Tuple<bool, string>> CanAddDocument(IEnumerable<IObject> selectedObjects)
        {
            // Materializing once avoids enumerating the selection twice below.
            var selectedObjsList = selectedObjects as IList<IObject> ?? selectedObjects.ToList();

            // The selection is accepted if any object has an XPS- or PDF-like file. The message is
            // given only when none does but some object's type has files, for example an object
            // holding only a .docx file, which gives (false, message).
            var isXpsOrPdfAlike = selectedObjsList.Any(x => x.ActualFileSnapshot.Files.Any(file => FileExtensionHelper.IsXpsOrPdfAlike(file.Name)));
            var isAnyFiles = !isXpsOrPdfAlike && selectedObjsList.Any(x => x.Type.HasFiles);

            return Task.FromResult(new Tuple<bool, string>(isXpsOrPdfAlike, isAnyFiles ? Properties.Resources.NoXpsFilesInChosenElements : null));
		}

        private void CompareWithDoc(Tuple<Guid, System.DateTime> versionTuple)
        {
            // Polls every 100 ms on a pool thread; there is no timeout, so the loop runs until the
            // model reports that it has loaded.
            Task.Factory.StartNew(() =>
            {
                while (!_comparable.IsLoaded)
                {
                    Thread.Sleep(100);
                }

                // UI-bound work is queued at Background priority, after pending input and render
                // work.
                _dialogService.UiThreadDispatcher.BeginInvoke(() =>
                {
                    PrepareForComparision();
                    _compareManager.AddToCompare(_comparable.CreateComparableRender());
                    _tabProvider.CreateNewTab(new Tuple<Guid, DateTime?>(versionTuple.Item1, versionTuple.Item2));
                },
                DispatcherPriority.Background);
            });
        }

        public IToolbarBuilder BuildCompareWith(IToolbarBuilder builder, IVersionableObjectNodeViewModel selectedObj)
        {
            var compareWith = builder.AddMenuItem("miCompareWith");
            compareWith.WithHeader(Properties.Resources.MenuItemCompareWith)
                .WithIcon(Icons.Instance.CompareWithIcon);
            compareWith.SubmenuRequested += (s, a) =>
            {
                // A null comparable yields false, which disables both the chooser item and every
                // version item.
                var isSelectionCanCompare = _comparable?.CanCompareDocument(selectedObj.CurrentVersionedObject.Id) ?? false;
                var chooseDocForCompareMenuItem = a.Builder.AddMenuItem("miChooseDocumentForCompare")
                    .WithIsEnabled(isSelectionCanCompare)
                    .WithCommand(CommandChooseDocumentForCompare);

                var snapshots = selectedObj.FileSnapshots.ToList();
                var objId = selectedObj.Id;
                // Versions are listed only when at least two snapshots hold an XPS- or PDF-like
                // file and the object id is not empty; with only one snapshot there is nothing to
                // compare with.
                var isAnySnapshotExists = snapshots.Count(f => f.Files.Any(file => FileExtensionHelper.IsXpsOrPdfAlike(file.Name)))
                                             > 1 &&
                                          objId != Guid.Empty;

                if (isAnySnapshotExists)
                {
                    a.Builder.AddSeparator();
                    var groupHeader = a.Builder.AddMenuItem("miPreviousVersions")
                        .WithHeader(new GroupHeaderMenuItem(Properties.Resources.PreviousVersions))
                        .WithIsEnabled(false);

                    // Newest first, so miCompareWithHistory0 is the latest eligible snapshot;
                    // already-checked snapshots are shown but disabled.
                    var orderedSnapshots = snapshots.Where(f => f.Files.Any(file => FileExtensionHelper.IsXpsOrPdfAlike(file.Name))).OrderByDescending(f => f.DateUtc);
                    for (int i = 0; i < orderedSnapshots.Count(); i++)
                    {
                        var snapshot = orderedSnapshots.ElementAt(i);
                        // An empty reason is shown as "<->"; the command parameter carries the
                        // object id and the snapshot's UTC date.
                        var itemMenu = a.Builder.AddMenuItem($"miCompareWithHistory{i}")
                            .WithHeader(new ToolbarVersionSubMenuItem
                            {
                                CreatedDate = snapshot.Date.ToString(FileSnapshotViewModel.SnapshotDateFormat),
                                Creator = snapshot.Creator,
                                Reason = !string.IsNullOrEmpty(snapshot.Reason) ? snapshot.Reason : "<->"
                            })
                            .WithIsEnabled(!snapshot.IsChecked && isSelectionCanCompare)
                            .WithCommand(CommandCompareWithPreviousVersion)
                            .WithCommandParameter(new Tuple<Guid, System.DateTime>(objId, snapshot.DateUtc));
                    }
                }
            };
            return builder;
        }

        public IContextMenuBuilder BuildCompareWith(ObjectsMenuBuildingContext builder, IVersionableObjectNodeViewModel selectedObj)
        {
            // Before SetComparableVariables has run, the context menu is returned unchanged.
            if (_compareManager == null) return builder;

            _comparable?.BuildCompareWithContextMenu(builder, selectedObj.CurrentVersionedObject.Id);
			return builder;
        }

        /// <summary>
        /// Must be called before any command runs. The mode flags are copied from the manager's
        /// current settings at this point.
        /// </summary>
        public void SetComparableVariables(ICompareManager compareManager, IComparableTabProvider tabProvider, IModelComparator comparable)
        {
            _compareManager = compareManager;
            _comparable = comparable;
            _tabProvider = tabProvider;
            _compareModeContext = new CompareMode()
            {
                IsText = _compareManager.Settings.IsText,
                IsManual = _compareManager.Settings.IsManual,
                IsOverlay = _compareManager.Settings.IsOverlay,
                IsByPages = _compareManager.Settings.IsByPages,
            };
        }
    }
}
