/*
 * Runs a fullscreen document preview for one versionable node. ToggleFullscreen builds a
 * FullscreenView and FullscreenViewModel, places the window on the screen that holds the document
 * explorer's window and hides the main client windows. The next toggle tears it all down again.
 * The store passes itself to the view model, which reaches the shared services, the commands and
 * DocumentChanged through it. The view and view-model fields are set only while fullscreen is
 * open. Closing can come from the toggle, the public CloseFullscreen overload or the window's
 * Unloaded event, and each path clears the documents, restores the main windows and asks the
 * explorer to show a target node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.DocumentPreview;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.Sdk;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;
using Microsoft.Practices.Prism.Commands;
using XpsResources = Welletec.Pilot.XpsRender.Properties.Resources;

namespace Welletec.Pilot.Client.FullscreenView
{
    public class FullscreenContextStore : PropertyChangedBase, IFullscreenContextStore
    {
        private readonly IDocumentExplorer _documentExplorer;
        /// <summary>
        /// Both fields are created anew on each open and set to null on close, so every member that
        /// reads them works only while fullscreen is open.
        /// </summary>
        private FullscreenView _fullscreenView;
        private FullscreenViewModel _fullscreenViewModel;
        /// <summary>
        /// The explorer window handle, captured on open: it becomes the fullscreen window's owner
        /// and picks which screen the window goes to.
        /// </summary>
        private IntPtr _currentHandle;
        private readonly IVersionableObjectNodeViewModel _node;

        public ISdkRenderCommandsExtender SkdRenderCommandsExtender { get; }
        public IViewModelContext ViewModelContext { get; }

        /// <summary>
        /// Reads through the current view model, so it is usable only while the fullscreen window
        /// exists.
        /// </summary>
        public IXpsViewerSdk XpsViewerSdk => _fullscreenViewModel.PreviewModel.XpsViewerSdk;
        public IContextWrapper ContextWrapper { get; }
        public IDialogService DialogService { get; }
        public IMultiSelectManager MultiSelectManager { get; }
        public IFullscreenListViewModel FullscreenListViewModel { get; }
        public IExtensionsObserver ExtensionsObserver { get; }

        public DelegateCommand<ScrollPosition> FullScreenOnCommand { get; set; }
        public DelegateCommand<ScrollPosition> FullScreenOffCommand { get; set; }
        public DelegateCommand ShowNavigationCommand { get; set; }
        public DelegateCommand NavigateLeftCommand { get; set; }
        public DelegateCommand NavigateRightCommand { get; set; }

        /// <summary>
        /// Flipped at the end of ToggleFullscreen and used by the next toggle to choose between
        /// opening and closing.
        /// </summary>
        public bool FullscrenModeEnabled { get; set; }

        public ILongProcessDialogManager LongProcessDialogManager { get; }

        public FullscreenContextStore(IVersionableObjectNodeViewModel node,
            IMultiSelectManager multiSelectManager,
            FullscreenListViewModel fullscreenListViewModel,
            IContextWrapper contextWrapper,
            IDialogService dialogService,
            IDocumentExplorer documentExplorer,
            ILongProcessDialogManager longProcessDialogManager,
            ISdkRenderCommandsExtender skdRenderCommandsExtender,
            IViewModelContext viewModelContext)
        {
            _node = node;
            _documentExplorer = documentExplorer;
            SkdRenderCommandsExtender = skdRenderCommandsExtender;
            ViewModelContext = viewModelContext;
            MultiSelectManager = multiSelectManager;
            FullscreenListViewModel = fullscreenListViewModel;
            ExtensionsObserver = fullscreenListViewModel.ExtensionsObserver;
            ContextWrapper = contextWrapper;
            DialogService = dialogService;
            LongProcessDialogManager = longProcessDialogManager;
            // Only the enter command exists after construction; InitCommands rebuilds the exit,
            // navigation and arrow commands on each open. Enter and exit both route to
            // ToggleFullscreen, where FullscrenModeEnabled decides the action.
            FullScreenOnCommand = new DelegateCommand<ScrollPosition>(ToggleFullscreen)
            {
                Caption = XpsResources.Fullscreen,
                Hint = $"{XpsResources.Fullscreen} (F11)",
                Icon = Icons.Instance.FullScreenIcon
            };
        }

        private void InitCommands()
        {
            FullScreenOffCommand = new DelegateCommand<ScrollPosition>(ToggleFullscreen)
            {
                Caption = XpsResources.ExitFullscreen,
                Hint = $"{XpsResources.ExitFullscreen} (F11)",
                Icon = Icons.Instance.FullScreenExitIcon
            };

            // The CanExecute delegates ask the fullscreen view model, so these commands reflect
            // the document list of the open view.
            ShowNavigationCommand = new DelegateCommand(ShowNavigation, CanShowNavigation)
            {
                Caption = Resources.ProjectNavigation,
                Hint = Resources.ProjectNavigation,
                Icon = Icons.Instance.CompareBrowse
            };
            NavigateLeftCommand = new DelegateCommand(NavigateLeft, CanNavigateLeft)
            {
                Caption = Resources.PreviousDocument,
                Hint = Resources.PreviousDocument,
                Icon = Icons.Instance.LeftArrow
            };
            NavigateRightCommand = new DelegateCommand(NavigateRight, CanNavigateRight)
            {
                Caption = Resources.NextDocument,
                Hint = Resources.NextDocument,
                Icon = Icons.Instance.RightArrow
            };
        }

        private void ToggleFullscreen(ScrollPosition scrollPosition)
        {
            if (!FullscrenModeEnabled)
            {
                // Fullscreen starts from the node's checked file snapshot, and the first one wins
                // if several are checked.
                var selectedSnapshot =
                    _node.FileSnapshots.FirstOrDefault(x => x.IsChecked);
                // With no checked snapshot nothing opens, and the early return also skips the flag
                // flip at the end, so the mode stays off.
                if (selectedSnapshot == null)
                    return;
                InitCommands();
                _fullscreenView = new FullscreenView();
                _fullscreenViewModel = new FullscreenViewModel(this, DialogService.UiThreadDispatcher, ViewModelContext, new DocumentContainerFactory(DialogService.UiThreadDispatcher));
                // The snapshot date and the caller's scroll position tell the view model which
                // version to select and where to scroll first.
                _fullscreenViewModel.SetStartSelectionOptions(selectedSnapshot.DateUtc, scrollPosition);
                _fullscreenView.DataContext = _fullscreenViewModel;
                // If the window is unloaded other than through this store, this handler still runs
                // the close path.
                _fullscreenView.Unloaded += FullscreenViewOnUnloaded;
                _fullscreenViewModel.ListViewModel.ShowNode(new NavigationTarget(_node.NavigationId), false, true);
                _currentHandle = _documentExplorer.GetWindowHandle();
                // Making the explorer window the Win32 owner keeps the fullscreen window above it
                // and ties their lifetimes together.
                new WindowInteropHelper(_fullscreenView).Owner = _currentHandle;

                // The fullscreen window is shown before the main windows are hidden, so it is
                // already visible when they disappear.
                PositionizeAndShowWindow();
                CollapseAll();
            }
            else
            {
                CloseFullscreen(scrollPosition);
            }

            FullscrenModeEnabled = !FullscrenModeEnabled;
        }

        private void CloseFullscreen(ScrollPosition scrollPosition, Guid? directoryId = null)
        {
            if (_fullscreenView == null)
                return;

            // Both values come from the view model, so they are read before it is cleared and
            // nulled below.
            var currentHistoryItem = _fullscreenViewModel.GetCurrentHistoryItem();
            var selectedSnapshot = _fullscreenViewModel.SelectedSnapshot;

            var docControls = _fullscreenView.grid.Children.OfType<DocumentUserControl>();
            foreach (var doc in docControls)
            {
                doc.Clear();
                doc.ViewModel.Clear(true);
            }

            // Unsubscribing before Close stops the Unloaded handler from calling back into this
            // method during teardown.
            _fullscreenView.Unloaded -= FullscreenViewOnUnloaded;
            _fullscreenView.grid.Children.Clear();
            _fullscreenView.Close();
            _fullscreenView = null;
            _fullscreenViewModel.Clear();
            _fullscreenViewModel = null;

            // Brings back the main client windows that CollapseAll hid on open.
            ShowAll();

            long? tick = null;
            // With no usable id, the node last selected in fullscreen is the target. If it is a
            // NodeViewModel, directoryId becomes its NavigationId and tick becomes the selected
            // snapshot's DateUtc ticks, so the explorer opens that exact version. With an explicit
            // id, tick stays null and only the node is targeted.
            if (!directoryId.HasValue || directoryId.Value.IsEmpty())
            {
                var selectedObjectToNavigate = currentHistoryItem?.Selected as NodeViewModel;
                if (selectedObjectToNavigate != null)
                {
                    tick = selectedSnapshot?.DateUtc.Ticks;
                    directoryId = selectedObjectToNavigate.NavigationId;
                }
            }

            // If neither source gave a non-empty id, the explorer is not asked to navigate.
            if (directoryId.HasValue && !directoryId.Value.IsEmpty())
            {
                var navigationTarget = tick == null
                    ? new NavigationTarget(directoryId.Value)
                    : new NavigationTarget(directoryId.Value, tick.Value);

                _documentExplorer.ShowNode(navigationTarget, false, scrollPosition);
            }
        }

        private void FullscreenViewOnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Uses the same origin scroll position that the public CloseFullscreen overload
            // passes.
            CloseFullscreen(new ScrollPosition(new Point(0, 0), 1));
        }

        private void PositionizeAndShowWindow()
        {
            // MainWindow is the fallback when no open WPF window has the explorer's handle.
            var wnd = System.Windows.Application.Current.MainWindow;
            foreach (Window editWnd in System.Windows.Application.Current.Windows)
            {
                var src = PresentationSource.FromVisual(editWnd) as HwndSource;
                if (src == null || src.Handle != _currentHandle)
                    continue;
                wnd = editWnd;
                break;
            }

            var screen = System.Windows.Forms.Screen.PrimaryScreen;
            // This is the center of the chosen window. For example, Left 1920 and ActualWidth 1600
            // give centerX 2720, which falls on a monitor whose bounds begin at x 1920.
            var centerX = (int) (wnd.Left + wnd.ActualWidth / 2);
            var centerY = (int) (wnd.Top + wnd.ActualHeight / 2);
            var containingPoint = new System.Drawing.Point(centerX, centerY);
            // A screen containing the center replaces the primary-screen default; if no screen
            // contains it, the primary screen is used.
            foreach (var scr in System.Windows.Forms.Screen.AllScreens)
            {
                if (scr.Bounds.Contains(containingPoint))
                {
                    screen = scr;
                }
            }

            // The window is placed in Normal state at the working area's corner and maximized only
            // after Show, so it maximizes on the chosen screen.
            _fullscreenView.WindowState = WindowState.Normal;
            _fullscreenView.WindowStartupLocation = WindowStartupLocation.Manual;
            _fullscreenView.Top = screen.WorkingArea.Top;
            _fullscreenView.Left = screen.WorkingArea.Left;
            _fullscreenView.Show();
            _fullscreenView.WindowState = WindowState.Maximized;
        }

        private void ShowAll()
        {
            foreach (var wnd in System.Windows.Application.Current.Windows)
            {
                if (wnd is IClientMainView clientMainViewInterface)
                    clientMainViewInterface.ShowWindow();
            }
        }

        private void CollapseAll()
        {
            // Windows that do not implement IClientMainView are left untouched; ShowAll walks the
            // same list to undo this.
            foreach (var wnd in System.Windows.Application.Current.Windows)
            {
                if (wnd is IClientMainView clientMainViewInterface)
                    clientMainViewInterface.HideWindow();
            }
        }

        private void ShowNavigation()
        {
            // These forwarders and the Can* checks below call the view model directly, so they
            // rely on fullscreen being open.
            _fullscreenViewModel.ShowNavigation();
        }

        private void NavigateLeft()
        {
            _fullscreenViewModel.NavigateLeft();
        }

        private void NavigateRight()
        {
            _fullscreenViewModel.NavigateRight();
        }

        private bool CanShowNavigation()
        {
            return _fullscreenViewModel.CanShowNavigation();
        }

        private bool CanNavigateLeft()
        {
            return _fullscreenViewModel.CanNavigateLeft();
        }

        private bool CanNavigateRight()
        {
            return _fullscreenViewModel.CanNavigateRight();
        }

        /// <summary>
        /// Old document controls are cleared before they are removed, so only the new document
        /// stays in the grid beside the window's toolbar, navigation and list. The order of the
        /// two Clear calls is the reverse of the order in CloseFullscreen.
        /// </summary>
        public void DocumentChanged(DocumentUserControl newDoc)
        {
            // ToList copies the controls first, because the loop removes items from the same
            // Children collection.
            var docControls = _fullscreenView.grid.Children.OfType<DocumentUserControl>().ToList();
            foreach (var doc in docControls)
            {
                doc.ViewModel.Clear(false);
                doc.Clear();
                _fullscreenView.grid.Children.Remove(doc);
            }

            _fullscreenView.grid.Children.Add(newDoc);
        }

        public void CloseFullscreen(Guid? directoryId = null)
        {
            // Entry point for closing from outside the toggle; an optional directoryId overrides
            // the node selected in fullscreen.
            CloseFullscreen(new ScrollPosition(new Point(0, 0), 1), directoryId);
        }

        public List<ToolbarItem> GetToolbarItems()
        {
            // A fresh list is built on each call from the commands InitCommands created, so it is
            // meaningful only after fullscreen has opened. The AutomationIds give the buttons
            // stable UI Automation identifiers.
            return new List<ToolbarItem>
            {
                new ToolbarItem(ShowNavigationCommand) {AutomationId = "navigationToolbarButton"},
                new ToolbarItem(NavigateLeftCommand) {AutomationId = "navigateLeftToolbarButton"},
                new ToolbarItem(NavigateRightCommand) {AutomationId = "navigateRightToolbarButton"}
            };
        }
    }
}
