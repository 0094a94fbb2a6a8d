/*
 * Keeps a borderless, transparent, non-focusable WPF window placed exactly over this decorator's
 * screen area, so content set through OverlayChild draws above whatever the host area renders. The
 * overlay window is owned by the application's main window, found on first render, or by a
 * floating window while the tab is undocked. Location, size, state and visibility events from
 * those windows drive UpdateOverlaySize and the show and hide logic. All instances share a static
 * map of undocked tabs and references to the current and previous active tab, which SetIsActive,
 * OnUndocked and OnDocked read and update. The overlay is positioned and shown only while the
 * instance is active, and Dispose releases the window and its event subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Application = System.Windows.Application;

namespace Welletec.Pilot.BimViewer.Controls.AirspaceOverlay
{
    public class AirspaceOverlay : Decorator, IDisposable
    {
        /// <summary>
        /// Maps a tab id to the floating window hosting it while undocked. It is shared by every
        /// instance, so SetIsActive on any instance returns early when its own id or the active id
        /// is in here.
        /// </summary>
        private static readonly Dictionary<Guid, Window> UndockedTabs = new Dictionary<Guid, Window>();
        /// <summary>
        /// Set by SetIsActive when a tab becomes active; the value it replaces moves to
        /// _previousActiveTab, which OnUndocked reactivates. Dispose clears both if they point at
        /// the disposed instance.
        /// </summary>
        private static AirspaceOverlay _currentActiveTab;
        private static AirspaceOverlay _previousActiveTab;

        /// <summary>
        /// Hosts OverlayChild. It is created once in the constructor and refuses to close until
        /// Dispose removes the Closing handler.
        /// </summary>
        private Window _transparentInputWindow;
        private Window _parentWindow;
        /// <summary>
        /// Window hosting this tab while undocked, or null while docked.
        /// </summary>
        private Window _floatingWindow;
        private Guid _tabId;
        /// <summary>
        /// Set once the main window has been found and its events hooked in OnRender.
        /// </summary>
        private bool _isInit;
        /// <summary>
        /// UpdateOverlaySizeCore positions and shows the overlay window only while this is true.
        /// </summary>
        private bool _isActive;

        public event EventHandler Inactivated;

        public AirspaceOverlay()
        {
            _transparentInputWindow = CreateTransparentWindow();
            _transparentInputWindow.Closing += TransparentInputWindowClosing;

            // The decorator can move on screen without its own size changing, so Loaded and every
            // layout pass also reposition the overlay.
            Loaded += (sender, args) => UpdateOverlaySize();
            LayoutUpdated += (sender, args) => UpdateOverlaySize();
        }

        public Guid TabId => _tabId;
        public Window ParentWindow => _parentWindow;

        /// <summary>
        /// Sets the id without hiding, showing or raising events; the tab counts as active only
        /// when the id equals activeTabId.
        /// </summary>
        public void SetTabId(Guid id, Guid activeTabId)
        {
            _tabId = id;
            _isActive = _tabId.Equals(activeTabId);
        }

        /// <summary>
        /// Ignored while this tab or the active tab is undocked, and when the state is unchanged.
        /// Activating only records this tab as current; the window appears later, when
        /// UpdateOverlaySizeCore runs. Deactivating hides the window and raises Inactivated.
        /// </summary>
        public void SetIsActive(bool isActive, Guid activeTabId)
        {
            if (UndockedTabs.ContainsKey(_tabId) || UndockedTabs.ContainsKey(activeTabId))
                return;

            if (_isActive == isActive)
                return;

            _isActive = isActive;

            if (_isActive)
            {
                _previousActiveTab = _currentActiveTab;
                _currentActiveTab = this;
            }

            if (!_isActive)
            {
                HideTransparentWindow();
                Inactivated?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// handle is a Win32 window handle; if it is not the root of a WPF Window, nothing happens.
        /// The overlay is moved under the floating window at once. Then the tab active before this
        /// one gets SetIsActive(true), which does nothing if it is still active.
        /// </summary>
        public void OnUndocked(IntPtr handle)
        {
            if (UndockedTabs.ContainsKey(_tabId))
                return;

            var window = HwndSource.FromHwnd(handle)?.RootVisual as Window;
            if (window == null)
                return;

            _floatingWindow = window;
            _floatingWindow.LocationChanged += ParentWindow_LocationChanged;
            _floatingWindow.Closing += ParentWindow_Closing;

            ToggleTransparentWindowWithOwner(_floatingWindow);
            UndockedTabs.Add(_tabId, _floatingWindow);

            _previousActiveTab?.SetIsActive(true, _previousActiveTab.TabId);
        }

        /// <summary>
        /// Reverses OnUndocked. The map entry is removed before the current active tab is
        /// deactivated, because SetIsActive ignores calls while this id is still in the map.
        /// </summary>
        public void OnDocked()
        {
            if (!UndockedTabs.ContainsKey(_tabId))
                return;

            _floatingWindow.LocationChanged -= ParentWindow_LocationChanged;
            _floatingWindow.Closing -= ParentWindow_Closing;
            _floatingWindow = null;

            ToggleTransparentWindowWithOwner(_parentWindow);
            UndockedTabs.Remove(_tabId);

            _currentActiveTab?.SetIsActive(false, _tabId);
        }

        /// <summary>
        /// Returns null and ignores writes once Dispose has cleared the window.
        /// </summary>
        public object OverlayChild
        {
            get => _transparentInputWindow?.Content;
            set
            {
                if (_transparentInputWindow != null)
                    _transparentInputWindow.Content = value;
            }
        }

        /// <summary>
        /// WPF requires WindowStyle.None when AllowsTransparency is true. Together with the
        /// transparent background, only the content draws over the host area.
        /// </summary>
        private static Window CreateTransparentWindow()
        {
            var window = new Window();
            AutomationProperties.SetAutomationId(window, "AUIDBimViewerOverlay");
            window.SnapsToDevicePixels = true;
            window.UseLayoutRounding = true;
            window.Background = Brushes.Transparent;
            window.AllowsTransparency = true;
            window.WindowStyle = WindowStyle.None;
            window.ShowInTaskbar = false;
            window.Focusable = false;
            return window;
        }

        /// <summary>
        /// Cancels every close request so the same window can be reused with Hide and Show. Dispose
        /// removes this handler first so that its own Close goes through.
        /// </summary>
        private void TransparentInputWindowClosing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            UpdateOverlaySize();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // Binds to Application.Current.MainWindow on the first render where it exists. While
            // it is null, the method returns before repositioning and tries again on the next
            // render.
            if (!_isInit)
            {
                _parentWindow = Application.Current.MainWindow;
                if (_parentWindow == null)
                    return;

                _transparentInputWindow.Owner = _parentWindow;
                _parentWindow.LocationChanged += ParentWindow_LocationChanged;
                _parentWindow.SizeChanged += ParentWindow_SizeChanged;
                _parentWindow.StateChanged += ParentWindow_StateChanged;
                _parentWindow.IsVisibleChanged += ParentWindow_IsVisibleChanged;
                _isInit = true;
            }

            UpdateOverlaySize();
        }

        /// <summary>
        /// Shows only if hidden and the main window is visible. The owner is the floating window
        /// when this tab is undocked and that window is visible, otherwise the main window.
        /// </summary>
        private void ShowTransparentWindow()
        {
            if (_transparentInputWindow.IsVisible)
                return;

            if (_parentWindow == null || !_parentWindow.IsVisible)
                return;

            var owner = _parentWindow;
            if (UndockedTabs.TryGetValue(_tabId, out var floatingWindow) && floatingWindow.IsVisible)
                owner = floatingWindow;

            _transparentInputWindow.Owner = owner;
            _transparentInputWindow.Show();

            // After a docked tab's overlay appears, each floating window is activated, which
            // brings it to the foreground again.
            if (!UndockedTabs.ContainsKey(_tabId))
            {
                foreach (var window in UndockedTabs.Values)
                    window.Activate();
            }
        }

        /// <summary>
        /// Owner is cleared after hiding; ShowTransparentWindow sets it again before the next Show.
        /// </summary>
        private void HideTransparentWindow()
        {
            if (!_transparentInputWindow.IsVisible)
                return;
            
            _transparentInputWindow.Hide();
            _transparentInputWindow.Owner = null;
        }

        /// <summary>
        /// Owner is reassigned while the window is hidden, then the window is shown without the
        /// _isActive or visibility checks of ShowTransparentWindow.
        /// </summary>
        private void ToggleTransparentWindowWithOwner(Window owner)
        {
            _transparentInputWindow.Hide();
            _transparentInputWindow.Owner = owner;
            _transparentInputWindow.Show();
        }

        /// <summary>
        /// Shared by visibility and minimize handling: not visible always hides, while visible
        /// shows only an active tab.
        /// </summary>
        private void OnParentWindowVisibilityChanged(bool isVisible)
        {
            if (!isVisible)
            {
                HideTransparentWindow();
                return;
            }

            if (_isActive)
                ShowTransparentWindow();
        }

        private void ParentWindow_StateChanged(object sender, EventArgs e)
        {
            // Minimized counts as not visible. In any other state the size update is queued at
            // ContextIdle, so it runs after the pending layout and render work of the restored or
            // maximized window.
            OnParentWindowVisibilityChanged(((Window)sender).WindowState != WindowState.Minimized);
            if (_parentWindow != null && _parentWindow.WindowState != WindowState.Minimized)
                Application.Current.Dispatcher?.BeginInvoke(new Action(UpdateOverlaySize), DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Also attached to the floating window, so moving either window repositions the overlay.
        /// </summary>
        private void ParentWindow_LocationChanged(object sender, EventArgs e)
        {
            UpdateOverlaySize();
        }

        private void ParentWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateOverlaySize();
        }

        private void ParentWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            OnParentWindowVisibilityChanged((bool)e.NewValue);
        }

        /// <summary>
        /// Attached only to the floating window; it hides the overlay and detaches it before that
        /// owner closes.
        /// </summary>
        private void ParentWindow_Closing(object sender, EventArgs e)
        {
            _transparentInputWindow.Hide();
            _transparentInputWindow.Owner = null;
        }

        /// <summary>
        /// Runs UpdateOverlaySizeCore directly. If that throws, one more attempt is queued on this
        /// element's dispatcher at ContextIdle, and a failure to queue is swallowed.
        /// </summary>
        private void UpdateOverlaySize()
        {
            try
            {
                UpdateOverlaySizeCore();
            }
            catch
            {
                try
                {
                    Dispatcher?.BeginInvoke(new Action(UpdateOverlaySizeCore), DispatcherPriority.ContextIdle);
                }
                catch
                {
                    // ignored
                }
            }
        }

        private void UpdateOverlaySizeCore()
        {
            if (!_isActive)
                return;

            // Without a presentation source the element is not in a shown visual tree, so there is
            // no screen position to read.
            var source = PresentationSource.FromVisual(this);
            if (source == null)
                return;

            // PointToScreen yields device pixels while window Left and Top are device-independent
            // units, so the DPI scale is divided out. At 150% scaling M11 is 1.5, and a screen X
            // of 300 becomes Left 200. Width and Height come from ActualWidth and ActualHeight,
            // which are already device-independent.
            var point = PointToScreen(new Point(0, 0));
            if (source.CompositionTarget != null)
            {
                point.X /= source.CompositionTarget.TransformToDevice.M11;
                point.Y /= source.CompositionTarget.TransformToDevice.M22;
            }

            _transparentInputWindow.Left = point.X;
            _transparentInputWindow.Top = point.Y;
            _transparentInputWindow.Width = ActualWidth;
            _transparentInputWindow.Height = ActualHeight;
            // A hidden overlay is shown only when active, with a main window that is not
            // minimized, and when that window is maximized or HasCorrectTopAndLeft holds.
            if (!_transparentInputWindow.IsVisible && _isActive && _parentWindow != null &&
                _parentWindow.WindowState != WindowState.Minimized &&
                (_parentWindow.WindowState == WindowState.Maximized || HasCorrectTopAndLeft()))
            {
                ShowTransparentWindow();
            }
        }

        private bool HasCorrectTopAndLeft()
        {
            // True only when both the overlay's Top and its Left differ by more than 0.0001 from
            // those of the floating window, or of the main window while docked. For example,
            // overlay Top 100 against host Top 100 gives false.
            return Math.Abs(_transparentInputWindow.Top - (_floatingWindow?.Top ?? _parentWindow.Top)) > 0.0001 &&
                   Math.Abs(_transparentInputWindow.Left - (_floatingWindow?.Left ?? _parentWindow.Left)) > 0.0001;
        }

        public void Dispose()
        {
            // Order matters: the Closing handler is removed before Close, otherwise the close
            // would be cancelled.
            _transparentInputWindow.Closing -= TransparentInputWindowClosing;
            _transparentInputWindow.Content = null;
            _transparentInputWindow.Close();
            _transparentInputWindow = null;

            if (_parentWindow != null)
            {
                _parentWindow.LocationChanged -= ParentWindow_LocationChanged;
                _parentWindow.SizeChanged -= ParentWindow_SizeChanged;
                _parentWindow.StateChanged -= ParentWindow_StateChanged;
                _parentWindow.IsVisibleChanged -= ParentWindow_IsVisibleChanged;
            }
            _parentWindow = null;

            // Static state is also cleaned up: this tab's undock entry and any current or previous
            // active reference to this instance.
            UndockedTabs.Remove(_tabId);
            if (_floatingWindow != null)
            {
                _floatingWindow.LocationChanged -= ParentWindow_LocationChanged;
                _floatingWindow.Closing -= ParentWindow_Closing;
            }
            _floatingWindow = null;

            if (_currentActiveTab == this)
                _currentActiveTab = null;
            if (_previousActiveTab == this)
                _previousActiveTab = null;

            OverlayChild = null;
        }
    }
}
