/*
 * The main application window persists its size and state, hides instead of closing, and tracks
 * foreground-window changes through a Win32 event hook. On Loaded it restores saved settings,
 * starts the clipboard monitor and installs the hook. Settings are saved again when the Windows
 * session ends and when the dispatcher starts shutting down; shutdown also removes the hook and
 * disposes the tray icon. Restore width and height are captured on every state change and before
 * maximising, so SavedState can record the normal-size bounds even while maximised.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Welletec.Pilot.Client;
using Welletec.Pilot.Client.FullscreenView;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Pilot.Properties;
using Welletec.Pilot.Theme.Controls.Windows.Tools;
using Welletec.Pilot.VisualElements.Tools;
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Practices.Prism.Commands;
using Xceed.Wpf.AvalonDock.Controls;
using Application = System.Windows.Application;
using RectS = Welletec.Pilot.BimViewer.Tools.SettingsSerialization.RectS;

namespace Welletec.Pilot.Pilot
{
    public partial class MainView : Welletec.Pilot.Theme.Controls.PureWindow, ISupportSettingsSerialization, IClientMainView
    {
        /// <summary>
        /// Signature for the SetWinEventHook callback; WinEventProc matches it.
        /// </summary>
        private delegate void WinEventDelegate(IntPtr hWinEventHook, uint eventType, IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime);

        /// <summary>
        /// Kept in a field so the delegate handed to native code is not garbage-collected while the
        /// hook is active. A collected delegate would fault when Windows calls it.
        /// </summary>
        private WinEventDelegate _activeWindowChangedDelegate;
        private IntPtr _winEventHook;
        /// <summary>
        /// Handle of the window that was in the foreground at the previous foreground-change event;
        /// it starts as zero.
        /// </summary>
        private IntPtr _prevActiveHandle;

        /// <summary>
        /// With process and thread ids of zero, WINEVENT_OUTOFCONTEXT makes the hook system-wide
        /// and delivered asynchronously. EVENT_SYSTEM_FOREGROUND is passed as both min and max, so
        /// only foreground changes arrive.
        /// </summary>
        const uint WINEVENT_OUTOFCONTEXT = 0;
        const uint EVENT_SYSTEM_FOREGROUND = 3;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr SetWinEventHook(uint eventMin, uint eventMax, IntPtr hmodWinEventProc,
           WinEventDelegate lpfnWinEventProc, uint idProcess, uint idThread, uint dwFlags);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool UnhookWinEvent(IntPtr hWinEventHook);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        public MainView()
        {
            InitializeComponent();
            VisualTextHintingMode = TextHintingMode.Fixed;
            VisualTextRenderingMode = TextRenderingMode.ClearType;
            Loaded += OnMainViewLoaded;
            // The lambda receives the view as a parameter instead of capturing this.
            Welletec.Pilot.Theme.Tools.WeakEvents.SubscribeShutdownStarted(Dispatcher, this, view => view.OnDispatcherOnShutdownStarted());
            Application.Current.SessionEnding += Current_SessionEnding;
            LocationChanged += OnLocationChanged;
        }

        public ImageSource AppIcon
        {
            get
            {
                // Falls back to the calling assembly when there is no entry assembly, and loads
                // the icon by that assembly's name at size 32.
                return ImageLoader.LoadIcon((Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).GetName().Name, "Images/icon.ico", 32);
            }
        }

        [SerializableSetting(StoreKind.User)]
        public WindowStateS SavedState
        {
            get
            {
                var state = WindowStateS.GetWindowState(this);

                // When maximised or minimised, the current bounds are not the normal size. Width
                // and height are therefore replaced with the restore size captured in
                // OnStateChanged or btnMaximize_Click.
                if (WindowState != WindowState.Normal)
                {
                    state.Rect.Width = RestoreWidth;
                    state.Rect.Height = RestoreHeight;
                }
                return state;
            }
            
            set
            {
                WindowStateS.ApplyToWindow(this, value);
            }
        }
        public double RestoreWidth { get; set; }
        public double RestoreHeight { get; set; }

        string ISupportSettingsSerialization.UniqueName
        {
            get { return "Main Window"; }
        }

        public Window Self
        {
            get { return this; }
        }

        public ICommand CodedUiToThreeQuartersAspectRatioCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    const int screenHeight = 1280;
                    const int screenWidth = 920;
                    var screen = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
                    //сделать размер окна 3/4 ратио, меньшее ребро стремится к высоте/ширине рабочей зоны монитора
                    var windowHeight = screen.Width>screen.Height ? screen.Height * screenHeight / screenWidth : screen.Width;
                    // For a landscape 1920x1040 work area, windowHeight = 1040*1280/920 = 1446
                    // with integer division, and windowWidth = 1040. For a portrait 1080x1900
                    // area, windowHeight = 1080 and windowWidth = 920*1080/1280 = 776.
                    var windowWidth = screen.Width>screen.Height ? screen.Height : screenWidth * screen.Width / screenHeight;

                    // Assigning SavedState applies the rectangle, not maximised and at the work
                    // area's top-left corner, through the same path that restores stored settings.
                    SavedState =new WindowStateS{ IsMaximized = false, Rect = new RectS(screen.X, screen.Y, windowHeight, windowWidth)};
                });
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
        }

        private void Current_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            // Saves the window settings when Windows logs off or shuts down.
            SettingsSerializer.Current.Save(this);
        }

        protected override void OnStateChanged(EventArgs e)
        {
            // RestoreBounds keeps the normal-state bounds while the window is maximised or
            // minimised, so these values stay usable for SavedState.
            RestoreWidth = RestoreBounds.Width;
            RestoreHeight = RestoreBounds.Height;
            base.OnStateChanged(e);
        }

        protected override void btnMaximize_Click(object sender, RoutedEventArgs e)
        {
            // Captured before the base maximise runs, while the window is still in its normal
            // state.
            RestoreWidth = RestoreBounds.Width;
            RestoreHeight = RestoreBounds.Height;
            base.btnMaximize_Click(sender, e);
        }

        private void OnMainViewLoaded(object sender, RoutedEventArgs e)
        {
            SettingsSerializer.Current.Restore(this);
            ClipboardMonitor.Init(Application.Current?.MainWindow);
            // The delegate is stored before SetWinEventHook so it lives as long as the native
            // registration.
            _activeWindowChangedDelegate = new WinEventDelegate(WinEventProc);
            _winEventHook = SetWinEventHook(EVENT_SYSTEM_FOREGROUND,
              EVENT_SYSTEM_FOREGROUND, IntPtr.Zero, _activeWindowChangedDelegate, 0, 0, WINEVENT_OUTOFCONTEXT);
        }

        public void HideWindow()
        {
            Hide();

            // Floating docking windows are hidden too, when a docking manager exists.
            if (tabHostView.tabDockingManager != null)
            {
                tabHostView.tabDockingManager.FloatingWindows.ForEach(w => w.Visibility = Visibility.Hidden);
            }
        }

        public void ShowBalloonTip(string title, string message, BalloonIcon icon)
        {
            // Queued on the window's dispatcher so the tray icon is touched on its own thread.
            Dispatcher.RunAsync(() => tiNotification.ShowBalloonTip(title, message, icon));
        }

       
        public void ShowWindow()
        {
            // Does nothing while any FullscreenView window is open.
            if(Application.Current.Windows.OfType<FullscreenView>().Any())
                return;
            MainWindowHelper.ActivateMainWindow();

            if (tabHostView.tabDockingManager != null)
            {
                tabHostView.tabDockingManager.FloatingWindows.ForEach(w => w.Visibility = Visibility.Visible);
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Closing is always cancelled, so the window and its floating windows are only hidden
            // and the window object stays alive.
            HideWindow();
            e.Cancel = true;
        }

        /// <summary>
        /// On each foreground change, IsPreviosActiveProperty on the containing window is set to
        /// true only if that window was the foreground window at the previous event. The current
        /// foreground handle is then recorded for the next call. For example, if the main window is
        /// active and the user switches to another app, the flag becomes true and _prevActiveHandle
        /// becomes the other app's handle.
        /// </summary>
        public void WinEventProc(IntPtr hWinEventHook, uint eventType,
            IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime)
        {
            var window = Welletec.Pilot.VisualElements.Tools.LayoutHelper.FindParent<Window>(this);
            if (window == null) return;
            
            window.SetValue(Welletec.Pilot.Theme.Controls.PureWindow.IsPreviosActiveProperty, _prevActiveHandle == WindowExtensions.GetWindowHandle(window));

            _prevActiveHandle = GetForegroundWindow();
        }

        private void OnDispatcherOnShutdownStarted()
        {
            // Removes the hook installed on load before saving the settings.
            UnhookWinEvent(_winEventHook);
            SettingsSerializer.Current.Save(this);
            // Disposes the tray icon only if it has not already been disposed.
            if (!tiNotification.IsDisposed)
            {
                tiNotification.Dispose();
            }
        }

        private void OnLocationChanged(object sender, EventArgs e)
        {
            if (tabHostView != null && tabHostView.ViewModel != null)
            {
                tabHostView.ViewModel.OnLocationChanged();
            }
        }

        void ISupportSettingsSerialization.FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            // Default used for SavedState when no value has been stored.
            defaultValuesByName["SavedState"] = WindowStateS.DefaultWindowStateAndNormalStateSize;
        }

        public bool Convert(ref object value, int version)
        {
            // No stored value is converted, whatever its version.
            return false;
        }
    }
}
