/*
 * Declares help-page paths, a file-or-folder mode for a remote file-system browser, and
 * notification contracts. A manager holds observable tabs, tracks the selected one and raises an
 * event on new notifications. Each disposable tab reports whether it has any or unread
 * notifications and can hide one by its Guid.
 */
using System;
using System.Collections.ObjectModel;

namespace Welletec.Pilot.Controls.Tools
{
    public static class HelpSections
    {
        public const string PILOT_COMMON_SETTINGS_SECTION = "Content/setup.htm";

        public const string MY_ADMIN_ATTRIBUTES = "Content/types_atributes.htm";

        public const string MY_ADMIN_AUTOMATION = "Content/avtomatizaciya.htm";
    }
}

namespace Welletec.Pilot.Controls
{
    public enum RemoteFileSystemBrowserMode
    {
        FilePicker,
        FolderPicker
    }
}

namespace Welletec.Pilot.Controls.Notifications
{
    public interface INotification
    {
        Guid Id { get; }
    }

    public interface INotificationsManager
    {
        event EventHandler NewNotification;

        INotificationsTab SelectedTab { get; set; }

        /// <summary>
        /// Being an ObservableCollection, it raises change notifications when tabs are added or
        /// removed, so bound views update without polling.
        /// </summary>
        ObservableCollection<INotificationsTab> NotificationTabs { get; }

        bool IsCapturedByUser { get; set; }
    }

    public interface INotificationsTab : IDisposable
    {
        event EventHandler<NotificationsListChangedEventArgs> NewNotification;

        string Name { get; }
        object Header { get; }

        bool HasNotifications { get; }

        bool HasUnreadNotifications { get; }

        bool IsActive { get; set; }

        void HideNotification(Guid id);
    }
}
