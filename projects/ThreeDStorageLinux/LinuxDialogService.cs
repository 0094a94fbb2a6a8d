/*
 * Opens the client's dialogs on Avalonia's UI thread and hands back each dialog's bool result as a
 * task. Every dialog method funnels into Show. Show builds the dialog inside the UI-thread call,
 * records it in LastDialog and awaits ShowDialog. The error, warning and exception variants all go
 * through ShowExceptionDialog, each with a different level and with the service's product name as
 * context. Notifications and help have no window here and only print a line to the console.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs.ConnectionDialog;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs.ExceptionDialog;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs.OpenFilePanel;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs.TaskDialog;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs.Tools;
using Welletec.Pilot.ThreeDStorageLinux.Services.DialogService;
using Welletec.Pilot.ThreeDStorageLinux.Themes.Controls.Notifications;

namespace Welletec.Pilot.ThreeDStorageLinux
{
    // 006's dialog service in the Linux client: its dialogs (006's views over their view models)
    // opened on the UI thread; the answer is the dialog's result. The client has no notification
    // window and no help of its own, so those are written to the output.
    public class LinuxDialogService : IDialogService
    {
        private readonly string _productName;
        /// <summary>
        /// The factory takes the open-files validator and returns the connection dialog. It is
        /// called on the UI thread from inside Show.
        /// </summary>
        private readonly Func<Action<Action>, PilotDialog> _connectionDialogFactory;

        // The connection dialog is made with the open-files check its OK runs.
        public LinuxDialogService(string productName, Func<Action<Action>, PilotDialog> connectionDialogFactory)
        {
            _productName = productName;
            _connectionDialogFactory = connectionDialogFactory;
            // UiThreadDispatcher records the current thread id in its constructor, so its ThreadId
            // is that of the thread creating this service.
            UiThreadDispatcher = new UiThreadDispatcher();
        }

        // The dialogs opened last, the exception dialog's among them.
        internal PilotDialog LastDialog { get; private set; }

        public IContextThreadDispatcher UiThreadDispatcher { get; }

        public Task<bool> ShowConnectionSettingsDialog(Action<Action> openFilesValidator, IOidcAuthHandler oidcAuthHandler)
            => Show(() => _connectionDialogFactory(openFilesValidator));

        public Task<bool> ShowOpenFilesDialog(OpenFilesPanelViewModel viewModelObject, string mountPoint)
            => Show(() => new OpenFilesPanelView { DataContext = viewModelObject });

        public Task<bool> ShowBusyFilesDialog(OpenFilesPanelViewModel viewModelObject)
            => Show(() => new OpenFilesPanelView { DataContext = viewModelObject });

        public Task<bool> ShowTaskDialog(TaskDialogViewModel viewModelObject)
            => Show(() => new TaskDialogView { DataContext = viewModelObject });

        public Task<bool> ShowExceptionDialog(string message, ExceptionLevel exceptionLevel, string contextName, object additionalContent = null, object additionalInfo = null)
        {
            // contextName fills the view model's ProductName. additionalContent goes both to the
            // constructor and to the AdditionalContent property.
            return Show(() => new ExeptionDialogView
            {
                DataContext = new ExceptionDialogViewModel(additionalContent)
                {
                    Message = message,
                    ExceptionLevel = exceptionLevel,
                    ProductName = contextName,
                    AdditionalContent = additionalContent,
                    AdditionalInfo = additionalInfo
                }
            });
        }

        /// <summary>
        /// The task is dropped, so the caller does not wait for the dialog to close and never sees
        /// its result. The same holds for the warning and exception overloads below.
        /// </summary>
        public void ShowErrorDialog(string message, object additionalContent = null)
            => ShowExceptionDialog(message, ExceptionLevel.Error, _productName, additionalContent);

        public void ShowWarningDialog(string message, object additionalContent = null)
            => ShowExceptionDialog(message, ExceptionLevel.Warning, _productName, additionalContent);

        /// <summary>
        /// The dialog shows the exception's Message, and the full ToString, stack trace included,
        /// goes in as AdditionalInfo.
        /// </summary>
        public void ShowExceptionDialog(Exception exception)
            => ShowExceptionDialog(exception.Message, ExceptionLevel.Exception, _productName, null, exception.ToString());

        /// <summary>
        /// SelectedTab may be null, and then the line ends right after "Notifications: ".
        /// </summary>
        public void ShowNotifications(INotificationsManager notificationsManager, bool staysOpen)
            => Console.WriteLine($"Notifications: {notificationsManager.SelectedTab?.Name}");

        public void CloseNotifications(INotificationsManager notificationsManager)
        {
        }

        public void ShowHelp() => Console.WriteLine("Help is not available in this client.");

        private Task<bool> Show(Func<PilotDialog> createDialog)
        {
            // InvokeAsync runs the lambda on the UI thread and unwraps its Task<bool>. The
            // returned task therefore completes when the dialog closes, not when it opens.
            return Dispatcher.UIThread.InvokeAsync(() =>
            {
                var dialog = createDialog();
                // LastDialog is set before the dialog is shown, so it already points to the open
                // dialog. It is only ever written on the UI thread.
                LastDialog = dialog;
                return dialog.ShowDialog<bool>();
            });
        }
    }
}
