/*
 * Dialog contract for the client, which also exposes the UI-thread dispatcher. Most dialogs return
 * Task<bool>, so a caller can await the outcome. The error, warning and plain-exception overloads
 * return void, so callers cannot wait on them. Notifications are shown and closed as a pair, using
 * the same manager.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs.ConnectionDialog;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs.ExceptionDialog;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs.OpenFilePanel;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs.TaskDialog;
using Welletec.Pilot.ThreeDStorageLinux.Themes.Controls.Notifications;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.ThreeDStorageLinux.Services.DialogService
{
    public interface IDialogService
    {
        IContextThreadDispatcher UiThreadDispatcher { get; }
        /// <summary>
        /// The validator takes an Action, which lets the dialog hand a callback to the open-files
        /// check.
        /// </summary>
        Task<bool> ShowConnectionSettingsDialog(Action<Action> openFilesValidator, IOidcAuthHandler oidcAuthHandler);
        
        Task<bool> ShowOpenFilesDialog(OpenFilesPanelViewModel viewModelObject, string mountPoint);
        Task<bool> ShowBusyFilesDialog(OpenFilesPanelViewModel viewModelObject);
        Task<bool> ShowTaskDialog(TaskDialogViewModel viewModelObject);
        /// <summary>
        /// additionalContent and additionalInfo default to null, so callers may pass only the
        /// message, level and context name.
        /// </summary>
        Task<bool> ShowExceptionDialog(string message, ExceptionLevel exceptionLevel, string contextName, object additionalContent = null, object additionalInfo = null);
        void ShowErrorDialog(string message, object additionalContent = null);
        void ShowWarningDialog(string message, object additionalContent = null);
        void ShowExceptionDialog(Exception exception);
        /// <summary>
        /// Should be matched by CloseNotifications with the same manager instance.
        /// </summary>
        void ShowNotifications(INotificationsManager notificationsManager, bool staysOpen);
        void CloseNotifications(INotificationsManager notificationsManager);
        void ShowHelp();
    }
}
