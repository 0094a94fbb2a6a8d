/*
 * Locked files notifications tab. It is disposable and has a Prism command that unlocks a file by
 * a nullable Guid.
 */
using Welletec.Pilot.Controls.Notifications;
using Microsoft.Practices.Prism.Commands;
using System;

namespace Welletec.Pilot.Client.Dialogs.Notifications.NotificationsManager
{
    public interface ILockedFilesTab: INotificationsTab, IDisposable
    {
        DelegateCommand<Guid?> UnlockFileCommand { get; }
    }
}
