/*
 * Contract for one tab in the notifications panel. A NewNotification event reports list changes,
 * and the tab exposes its name, header and unread state. It can hide a notification by Guid.
 * Because it extends IDisposable, owners must dispose it.
 */
using Welletec.Pilot.Controls.Notifications;
using Avalonia.Threading;
using ReactiveUI;
using System;
using Microsoft.VisualBasic;
using Avalonia.Data;

namespace Welletec.Pilot.ThreeDStorageLinux.Themes.Controls.Notifications
{
    public interface INotificationsTab: IDisposable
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
