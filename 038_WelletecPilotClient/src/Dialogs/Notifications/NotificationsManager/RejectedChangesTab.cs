/*
 * Defines the rejected-changes tab, which supplies only its name and a locked-file brush. It keeps
 * no list: HasNotifications stays false from the base class, while reconnects and the unread flag
 * are still handled there.
 */
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.Client.Tools;
using System;
using System.Windows.Media;
using Welletec.Pilot.Client.Common;
using IEventAggregator = Welletec.Pilot.SDK.IEventAggregator;

namespace Welletec.Pilot.Client.Dialogs.Notifications.NotificationsManager
{
    public class RejectedChangesTab : NotificationsTabBase
    {
        public RejectedChangesTab(IEventAggregator events, IContextWrapper context, IDialogService dialogService, INavigationProvider navigationProvider, IPilotStorage pilotStorage, IConnectionListener connectionListener, ITrayController trayController)
            : base(events, context, dialogService, navigationProvider, pilotStorage, connectionListener, trayController)
        {
        }

        public override string Name => Resources.RejectedChangesTabName;

        public override Brush Brush => Icons.Instance.LockedFileBrush;

        /// <summary>
        /// Does nothing, because the tab holds no items to remove.
        /// </summary>
        public override void HideNotification(Guid id)
        {
        }
    }
}
