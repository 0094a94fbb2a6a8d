using System;
using System.Collections.ObjectModel;

namespace Welletec.Pilot.ThreeDStorageLinux.Themes.Controls.Notifications
{
    /// <summary>
    /// The notification window's host of tabs (006's NotificationManager), which the dialog
    /// service shows and closes: the tabs holding notifications, the selected one, and whether the
    /// person holds the window open.
    /// </summary>
    public interface INotificationsManager
    {
        event EventHandler NewNotification;
        INotificationsTab SelectedTab { get; set; }
        ObservableCollection<INotificationsTab> NotificationTabs { get; }
        bool IsCapturedByUser { get; set; }
    }
}
