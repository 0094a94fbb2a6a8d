/*
 * Main window of the viewer. It restores and saves its layout through SettingsSerializer, opens
 * files given on the command line or dropped onto it, and implements IViewHandler for
 * FullscreenRunner. On load it builds a FullscreenRunner around the MainViewModel in DataContext
 * and subscribes a stored handler to the model's toggle event; Unloaded removes that handler.
 * Settings are saved both on unload and when the dispatcher begins shutting down. The fullscreen
 * window is an owned window bound to the fullscreen view model, and it is closed and released when
 * the runner switches back.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Controls.Windows.Tools;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.XpsViewer
{
    public partial class MainView : PureWindow, ISupportSettingsSerialization, IViewHandler
    {
        private FullscreenMainView _fullscreenMainView;
        private FullscreenRunner _fullscreenRunner;
        /// <summary>
        /// Kept in a field so the exact delegate added in OnMainViewLoaded can be removed in
        /// OnUnloaded.
        /// </summary>
        private EventHandler _toggleFullscreenHandler;
        public MainView()
        {
            InitializeComponent();
            Loaded += OnMainViewLoaded;
            // Saves settings when the dispatcher begins shutting down, in addition to the save in
            // OnUnloaded.
            Dispatcher.SubscribeShutdownStarted(this, o => o.SaveState());
            ContentRendered += OnContentRendered;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Falls back to the calling assembly when GetEntryAssembly returns null, which it can do
        /// in some hosts.
        /// </summary>
        public ImageSource AppIcon => ImageLoader.LoadIcon(
            (Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).GetName().Name, "Images/icon.ico", 32);

        [SerializableSetting(Version = 2)]
        public WindowStateS SavedState
        {
            get => WindowStateS.GetWindowState(this);
            set => WindowStateS.ApplyToWindow(this, value);
        }

        [SerializableSetting(Version = 3)]

        public GridInfoS GridInfo
        {
            get => GridInfoS.FromGrid(documentPreview.RootView);
            set
            {
                // Reading takes effect at once, but applying is handed to Dispatcher.RunAsync
                // instead of being done inside the setter.
                Dispatcher.RunAsync(() => GridInfoS.ApplyToGrid(documentPreview.RootView, value));
            }
        }

        [SerializableSetting(Version = 2)]
        public bool IsTabControlExpanded
        {
            get => (bool) documentPreview.xpsViewerTabControl.GetValue(TabControlEx.IsExpandedProperty);
            set => documentPreview.xpsViewerTabControl.SetValue(TabControlEx.IsExpandedProperty, value);
        }

        void ISupportSettingsSerialization.FillDefaultValues(System.Collections.Generic.Dictionary<string, object> defaultValuesByName)
        {
            // Only SavedState gets a default here; the other settings have none.
            defaultValuesByName["SavedState"] = WindowStateS.DefaultWindowStateAndNormalStateSize;
        }

        /// <summary>
        /// Returns false for every value and version and never changes value.
        /// </summary>
        public bool Convert(ref object value, int version)
        {
            return false;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.BindEvent<Button>("btnClose", c => c.Click += OnCloseButtonClick);
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs routedEventArgs)
        {
            (DataContext as MainViewModel)?.Shutdown();
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            SettingsSerializer.Current.Save(this);
            var model = (DataContext as MainViewModel);
            if (model != null)
            {
                model.OnToggleFullscreenMode -= _toggleFullscreenHandler;
            }
        }

        private void SaveState()
        {
            SettingsSerializer.Current.Save(this);
        }

        private void OnMainViewLoaded(object sender, RoutedEventArgs e)
        {
            // Settings are restored before the runner is set up and before any file from the
            // command line is opened.
            SettingsSerializer.Current.Restore(this);
            
            var model = (DataContext as MainViewModel);
            if (model != null)
            {
                // Created only when DataContext holds a MainViewModel; without one, fullscreen
                // toggling is never wired.
                _fullscreenRunner = new FullscreenRunner(model,this);
                _toggleFullscreenHandler = (o, args) =>
                {
                    _fullscreenRunner.OnToggleFullscreenMode(o, args);
                };
                model.OnToggleFullscreenMode += _toggleFullscreenHandler;
            }
            var inputParametersReader = new InputParametersReader();
            // GetCommandLineArgs includes the program path as its first element, and the reader
            // receives the whole array.
            var isNeedOpenFile = inputParametersReader.IsNeedOpenFile(Environment.GetCommandLineArgs());
            // Set on every load, whether or not a file is opened.
            PrinterOptions.IsShowVirtualPrinters = inputParametersReader.IsShowVirtualPrinters;
            if (isNeedOpenFile)
            {
                OpenFileByPath(inputParametersReader.FilePath);
            }
        }

        private void OnContentRendered(object sender, EventArgs eventArgs)
        {
            (DataContext as MainViewModel)?.CheckClientIsUpToDateOnStart(sender, eventArgs);
        }

        public string UniqueName => "Pilot-XPS Main Window";

        public void HideWindow()
        {
            Visibility = Visibility.Hidden;
            Hide();
        }

        public void ShowWindow()
        {
            Visibility = Visibility.Visible;
            Activate();
            Focus();
        }

        private void MainView_OnDrop(object sender, DragEventArgs e)
        {
            var data = e.Data as DataObject;
            // When several files are dropped, only the first in the list is opened.
            if (data != null && data.ContainsFileDropList())
                OpenFileByPath(data.GetFileDropList()[0]);
        }

        private void OpenFileByPath(string filePath)
        {
            (DataContext as MainViewModel)?.OpenFile(filePath);
        }

        public void CreateAndShowFullscreenView(MainViewModel fullscreen)
        {
            // Owned by this window and centered on it; the main window is hidden by the runner
            // before this is shown.
            _fullscreenMainView = new FullscreenMainView
            {
                DataContext = fullscreen,
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            _fullscreenMainView.Show();
        }

        public void CloseFullscreenView()
        {
            _fullscreenMainView.Close();
            // Cleared so that the next switch to fullscreen creates a fresh window.
            _fullscreenMainView = null;
        }
    }

    /// <summary>
    /// MainView has no Hide or Show of its own, so those two members come from its base class;
    /// HideWindow and ShowWindow are not part of this interface.
    /// </summary>
    public interface IViewHandler
    {
        void Hide();
        void Show();
        void CreateAndShowFullscreenView(MainViewModel fullscreen);
        void CloseFullscreenView();
    }
}
