/*
 * Defines the syncing tab, which supplies its name and a synchronization brush and inherits
 * everything else from NotificationsTabBase. It keeps no items, so HasNotifications stays false.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.Client.Tools;
using System;
using System.Windows.Media;
using IEventAggregator = Welletec.Pilot.SDK.IEventAggregator;

namespace Welletec.Pilot.Client.Dialogs.Notifications.NotificationsManager.Tabs
{
    public class SyncingTab : NotificationsTabBase
    {
        public SyncingTab(IEventAggregator events, IContextWrapper context, IDialogService dialogService, INavigationProvider navigationProvider, IPilotStorage pilotStorage, IConnectionListener connectionListener, ITrayController trayController)
            : base(events, context, dialogService, navigationProvider, pilotStorage, connectionListener, trayController)
        {
        }

        public override string Name => Resources.SyncingTabName;

        public override Brush Brush => Icons.Instance.SyncronizationBrush;

        /// <summary>
        /// Does nothing, because the tab holds no entries to hide.
        /// </summary>
        public override void HideNotification(Guid id)
        {

        }
    }
}
