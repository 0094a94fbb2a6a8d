/*
 * Creates the installer's WPF pages and shows message and folder dialogs owned by the main window.
 * Each view is created once in the constructor. Each Get method builds a fresh view model wired to
 * the shared main view model, dispatcher and this service, attaches it to that view, and returns
 * the same view, so repeated calls reuse the page but replace its model. Dialogs find their owner
 * through the main view model's window handle: message boxes go through HwndSource, and the
 * WinForms folder browser goes through WindowWrapper.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Welletec.Pilot.Installer.Dialogs.ViewModels;
using Welletec.Pilot.Installer.Dialogs.Views;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace Welletec.Pilot.Installer.Dialogs
{
    /// <summary>
    /// Adapts a raw window handle to the WinForms IWin32Window interface so a WinForms dialog can
    /// take the WPF window as its owner.
    /// </summary>
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        private IntPtr _hwnd;

        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        #region IWin32Window Members  

        public IntPtr Handle
        {
            get
            {
                return _hwnd;
            }
        }

        #endregion
    }

    public class DialogService : IDialogService
    {
        private readonly MainWindowViewModel mainViewModel;
        private readonly Dispatcher dispatcher;
        private readonly bool isServer;
        private readonly bool showRunCheck;

        private readonly InstallView installView;
        private readonly MaintenanceWelcomeView maintenanceWelcomeView;
        private readonly ProgressView progressView;
        private readonly FinishView finishView;
        private readonly UpdateView updateView;

        private readonly IDomainService domainService;

        /// <summary>
        /// Sets only the dispatcher and leaves the views, main view model and domain service null.
        /// The Get and Show methods therefore need the four-argument constructor.
        /// </summary>
        public DialogService(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public DialogService(MainWindowViewModel mainViewModel, Dispatcher dispatcher, bool isServer, bool showRunCheck)
        {
            this.mainViewModel = mainViewModel;
            this.dispatcher = dispatcher;
            this.isServer = isServer;
            this.showRunCheck = showRunCheck;
            this.maintenanceWelcomeView = new MaintenanceWelcomeView();

            this.progressView = new ProgressView();
            this.finishView = new FinishView();

            this.installView = new InstallView();
            this.updateView = new UpdateView();

            // DomainService works out domain membership in its constructor, so it is queried once
            // here and the result is shared by every InstallViewModel.
            this.domainService = new DomainService();
        }
        
        public ProgressView GetProgressView(bool silent)
        {
            // The silent flag goes to the progress view model; SilentUpdateViewModel asks for this
            // view with true.
            var viewModel = new ProgressViewModel(mainViewModel, dispatcher, this, silent);
            this.progressView.ViewModel = viewModel;
            return progressView;
        }

        public InstallView GetInstallView()
        {
            var viewModel = new InstallViewModel(mainViewModel, dispatcher, installView, this, domainService, isServer);
            installView.ViewModel = viewModel;
            return installView;
        }

        public FinishView GetFinishView()
        {
            var viewModel = new FinishViewModel(mainViewModel, dispatcher, isServer, showRunCheck);
            finishView.ViewModel = viewModel;
            return finishView;
        }

        public MaintenanceWelcomeView GetMaintenanceWelcomeView()
        {
            var viewModel = new MaintenanceWelcomeViewModel(mainViewModel, dispatcher, this);
            maintenanceWelcomeView.ViewModel = viewModel;
            return maintenanceWelcomeView;
        }

        public UpdateView GetUpdateView()
        {
            var viewModel = new UpdateViewModel(mainViewModel, dispatcher, this);
            updateView.ViewModel = viewModel;
            return updateView;
        }

        public void ShowInformationDialog(string info)
        {
            ShowMessage(info, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public bool ShowQuestionDialog(string info)
        {
            // Only Yes gives true; No or closing the box gives false.
            return ShowMessage(info, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        public void ShowErrorDialog(string info)
        {
            ShowMessage(info, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// The out value is first set to the starting folder and is overwritten only when the user
        /// presses OK. On cancel the method returns false and the value stays the starting folder,
        /// which may be an empty string.
        /// </summary>
        public bool ShowOpenDirectoryDialog(string description, string currentDir, out string directory)
        {
            // Старт с существующего каталога
            string existsCurrentDir = GetExistsFolder(currentDir);

            var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = description };
            // The chained assignment gives the dialog and the out parameter the same starting
            // path.
            directory = dialog.SelectedPath = existsCurrentDir;

            if (dialog.ShowDialog(new WindowWrapper(this.mainViewModel.Hwnd)) == System.Windows.Forms.DialogResult.OK)
            {
                directory = dialog.SelectedPath;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null when the handle has no HwndSource or its root visual is not a Window.
        /// </summary>
        private static Window FromHandle(IntPtr handle)
        {
            var hwndSource = HwndSource.FromHwnd(handle);
            return hwndSource == null ? null : hwndSource.RootVisual as Window;
        }   

        private MessageBoxResult ShowMessage(string info, MessageBoxButton button, MessageBoxImage image)
        {
            // Without a WPF owner window the message box is shown unowned, still titled with the
            // product name.
            var owner = FromHandle(this.mainViewModel.Hwnd);
            return owner == null
                ? MessageBox.Show(info, mainViewModel.ProductName, button, image)
                : MessageBox.Show(owner, info, mainViewModel.ProductName, button, image);
        }
        
        /// <summary>
        /// Walks up the path until an existing directory is found. For example,
        /// C:\Programs\Pilot\bin, where only C:\Programs exists, checks bin, then Pilot, then
        /// returns C:\Programs. A missing root gives a null parent, and null or invalid input makes
        /// the Directory calls throw; the catch turns all of these into an empty string.
        /// </summary>
        private string GetExistsFolder(string path)
        {
            try
            {
                string checkedPath = path;

                if (Directory.Exists(checkedPath))
                    return checkedPath;

                var parentDirInfo = Directory.GetParent(checkedPath);
                return GetExistsFolder(parentDirInfo.FullName);
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
