using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls.Dialogs.DialogService;
using Welletec.Pilot.Controls.Notifications;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.VisualElements.Dialogs.Messagebox;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Tools.Behaviors;
using WindowStyle = Welletec.Pilot.Controls.Dialogs.DialogService.WindowStyle;
using Welletec.Pilot.Theme.Controls.Windows.Tools;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// The dialogs every client dialog service shares: calls on the UI thread, content shown in a
    /// dialog or standalone window, the standalone windows kept until they close, errors,
    /// warnings, exceptions, the delete confirmation and the long process dialog.
    /// </summary>
    public abstract class DialogServiceBase
    {
        private readonly IContextThreadDispatcher _dispatcher;

        /// <summary>
        /// The standalone (non-modal) windows open now; each is removed when it closes.
        /// </summary>
        protected readonly IList<Window> _standaloneWindows = new List<Window>();

        protected DialogServiceBase(IContextThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public IContextThreadDispatcher UiThreadDispatcher => _dispatcher;

        /// <summary>
        /// Runs the action at once when called on the UI thread, else waits for it there.
        /// </summary>
        public void OnUiThread(Action action)
        {
            if (_dispatcher.ThreadId == Thread.CurrentThread.ManagedThreadId)
                action();
            else
                _dispatcher.Invoke(action);
        }

        public void OnUiThreadAsync(Action action)
        {
            _dispatcher.BeginInvoke(action);
        }

        public void OnUiThreadAsync(Action action, DispatcherPriority priority)
        {
            _dispatcher.BeginInvoke(action, (int)priority);
        }

        /// <summary>
        /// Shows the content (a view, or a view model its data template shows) in a modal window
        /// over the owner window and returns the window's result.
        /// </summary>
        public bool? ShowDialog(object content, DialogOptions options = null)
        {
            var window = CreateWindow(content, options ?? DialogOptions.DefaultDialogOptions);
            window.ShowInTaskbar = false;
            return window.ShowDialog();
        }

        /// <summary>
        /// Shows the content in a window of its own, not modal; onCloseAction runs when it closes.
        /// Returns null: the window is still open.
        /// </summary>
        public bool? ShowStandaloneDialog(object content, DialogOptions options = null, Action onCloseAction = null)
        {
            var window = CreateWindow(content, options ?? DialogOptions.DefaultDialogOptions);
            ShowStandalone(window, onCloseAction);
            return null;
        }

        /// <summary>
        /// Brings the first standalone window meeting the condition to the front; false if none.
        /// </summary>
        public bool ActivateIfExists(Func<Window, bool> condition)
        {
            var window = GetStandaloneWindow(condition);
            if (window == null)
                return false;
            if (window.WindowState == WindowState.Minimized)
                window.WindowState = WindowState.Normal;
            window.Activate();
            return true;
        }

        /// <summary>
        /// Brings the first standalone window showing content (or a data context) of the type to
        /// the front; false if none.
        /// </summary>
        public bool ActivateIfExists(Type contentType)
        {
            return ActivateIfExists(w => w.Content?.GetType() == contentType || w.DataContext?.GetType() == contentType);
        }

        public Window GetStandaloneWindow(Func<Window, bool> condition)
        {
            return _standaloneWindows.FirstOrDefault(condition);
        }

        /// <summary>
        /// Opens the notification window on the manager's tabs unless notifications are turned off
        /// (CanShowNotifications); while one is open it is kept as it is.
        /// </summary>
        public void ShowNotifications(INotificationsManager notificationsManager, bool staysOpen)
        {
            OnUiThread(() =>
            {
                if (!CanShowNotifications() || GetStandaloneWindow(x => x is NotificationWindow) != null)
                    return;
                ShowStandalone(new NotificationWindow(notificationsManager) { StaysOpen = staysOpen }, null);
            });
        }

        public void CloseNotifications(INotificationsManager notificationsManager)
        {
            OnUiThread(() => GetStandaloneWindow(x => x is NotificationWindow)?.Close());
        }

        public void CloseAllStandaloneWindows()
        {
            foreach (var window in _standaloneWindows.ToList())
                window.Close();
        }

        public void ShowError(string message, string processName = null, object additionalContent = null)
        {
            OnUiThread(() =>
            {
                var entry = GetApplicationAssembly();
                var view = new ExceptionDialog
                {
                    DataContext = new ExceptionDialogViewModelBuilder(entry)
                        .Error(message, processName, ExceptionLevel.Error, LoadApplicationIcon(entry), additionalContent),
                    Owner = LayoutHelper.GetOwnerWindow()
                };
                view.ShowDialog();
            });
        }

        public void ShowWarning(string message, string processName = null, object additionalContent = null)
        {
            OnUiThread(() =>
            {
                var entry = GetApplicationAssembly();
                var view = new ExceptionDialog
                {
                    DataContext = new ExceptionDialogViewModelBuilder(entry)
                        .Error(message, processName, ExceptionLevel.Warning, LoadApplicationIcon(entry), additionalContent),
                    Owner = LayoutHelper.GetOwnerWindow()
                };
                view.ShowDialog();
            });
        }

        /// <summary>
        /// A warning in a window of its own; onClose runs when it closes.
        /// </summary>
        public void ShowStandaloneWarning(string message, string contextName, object additionalContent, Action onClose)
        {
            OnUiThread(() =>
            {
                var entry = GetApplicationAssembly();
                var view = new ExceptionDialog
                {
                    DataContext = new ExceptionDialogViewModelBuilder(entry)
                        .Error(message, contextName, ExceptionLevel.Warning, LoadApplicationIcon(entry), additionalContent),
                    ShowInTaskbar = true
                };
                ShowStandalone(view, onClose);
            });
        }

        public virtual void ShowException(Exception exception)
        {
            var entry = GetApplicationAssembly();
            var view = new ExceptionDialog
            {
                DataContext = new ExceptionDialogViewModelBuilder(entry).Exception(exception, LoadApplicationIcon(entry)),
                Owner = LayoutHelper.GetOwnerWindow()
            };
            view.ShowDialog();
        }

        /// <summary>
        /// Yes, No and Cancel: true for Yes, null for No, false for Cancel or a closed window (as
        /// the two-button form tells No apart).
        /// </summary>
        public bool? ShowActionConfirmationDialogWithCancel(string title, string message, string yesButtonCaption, string noButtonCaption, string cancelButtonCaption)
        {
            var viewModel = new YesNoCancelMessageBoxModel(title, message, MessageBoxButton.YesNoCancel, yesButtonCaption, noButtonCaption, cancelButtonCaption);
            var result = ShowDialog(new YesNoCancelMessageBoxView { DataContext = viewModel }, new DialogOptions(title));
            return viewModel.IsNoPressed ? null : result ?? false;
        }

        public bool? AskDeleteConfirmation(string message)
        {
            bool? result = false;
            OnUiThread(() =>
            {
                result = ShowDialog(new Dialogs.Messagebox.MessageBoxModel(Properties.Resources.CommandDelete, message, MessageBoxButton.YesNo),
                    DialogOptions.FixedSizeDialogOptions);
            });
            return result;
        }

        /// <summary>
        /// Shows the process dialog while the action runs on a worker thread; continueWithAction
        /// runs on the UI thread afterwards. The dialog closes by itself unless the action failed.
        /// </summary>
        public void ShowLongProcessDialog(string processInfo, string processName, string solution, Action<CancellationToken> action, Action continueWithAction = null, bool cancelationEnabled = true)
        {
            OnUiThread(() =>
            {
                var viewModel = new ProcessViewModel(processInfo, solution, (IDialogService)this, cancelationEnabled);
                if (!string.IsNullOrEmpty(processName))
                    viewModel.WindowTitle = processName;
                var view = new ProcessView
                {
                    DataContext = viewModel,
                    Owner = LayoutHelper.GetOwnerWindow(),
                    ShowInTaskbar = false
                };
                view.Closed += (s, a) => viewModel.CancelCommand.Execute(null);
                viewModel.Run(action, continueWithAction);
                view.Show();
            });
        }

        public void ShowLongProcessDialog(string processInfo, string processName, string solution, Func<CancellationToken, Task> action, Action continueWithAction = null, bool cancelationEnabled = true)
        {
            ShowLongProcessDialog(processInfo, processName, solution, token => action(token).GetAwaiter().GetResult(), continueWithAction, cancelationEnabled);
        }

        /// <summary>
        /// Whether balloon notifications may be shown now.
        /// </summary>
        protected virtual bool CanShowNotifications()
        {
            return true;
        }

        private void ShowStandalone(Window window, Action onClose)
        {
            window.SetValue(StandaloneWindowBehavior.EnableProperty, true);
            _standaloneWindows.Add(window);
            window.Closed += (s, a) =>
            {
                _standaloneWindows.Remove(window);
                onClose?.Invoke();
            };
            window.Show();
        }

        /// <summary>
        /// The window ShowDialog would show the content in, not shown yet; showInTaskbar as given.
        /// </summary>
        protected Window GetWindowToShow(object content, DialogOptions options, bool showInTaskbar)
        {
            var window = CreateWindow(content, options ?? DialogOptions.DefaultDialogOptions);
            window.ShowInTaskbar = showInTaskbar;
            return window;
        }

        private static Window CreateWindow(object content, DialogOptions options)
        {
            Window window;
            if (options.WindowStyle == WindowStyle.PureWindow)
                window = new PureWindow();
            else
                window = new DialogWindow();
            // A view model content is shown by its data template (DialogViewTemplates.xaml).
            window.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/Welletec.Pilot.Desktop;component/038/DialogViewTemplates.xaml", UriKind.Relative) });
            window.Content = content;
            // A view model (the content, or a view's data context) closes its window through
            // CloseView (with a result, or none).
            if ((content as PropertyChangedBase ?? (content as FrameworkElement)?.DataContext) is PropertyChangedBase viewModel)
                viewModel.CloseViewRequested += (s, result) =>
                {
                    if (result.HasValue)
                        window.CloseWithResult(result.Value);
                    else
                        window.Close();
                };
            window.Title = options.Title ?? (content as ITitleProvider)?.Title
                ?? ((content as FrameworkElement)?.DataContext as ITitleProvider)?.Title ?? string.Empty;
            window.ResizeMode = options.IsResizable ? ResizeMode.CanResize : ResizeMode.NoResize;
            window.SizeToContent = options.IsResizable ? SizeToContent.Manual : SizeToContent.WidthAndHeight;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (options.ParentWindow != IntPtr.Zero)
                new WindowInteropHelper(window).Owner = options.ParentWindow;
            else
                window.Owner = LayoutHelper.GetOwnerWindow();
            return window;
        }

        private static Assembly GetApplicationAssembly()
        {
            return Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
        }

        private static System.Windows.Media.ImageSource LoadApplicationIcon(Assembly entry)
        {
            return ImageLoader.LoadIcon(entry.GetName().Name, "Images/icon.ico", 16);
        }
    }
}
