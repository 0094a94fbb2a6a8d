/*
 * Defines a notifications tab for modified files. It supplies only its name and icon brush to the
 * shared tab base and passes every dependency through to that base. Its HideNotification override
 * is empty, so hiding by id has no effect on this tab.
 */
using System;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.VirtualFileSystem;
using System.Windows.Media;
using IEventAggregator = Welletec.Pilot.SDK.IEventAggregator;

namespace Welletec.Pilot.Client.Dialogs.Notifications.NotificationsManager
{
    public class ModifiedFilesTab : NotificationsTabBase
    {
        public ModifiedFilesTab(IEventAggregator events, IContextWrapper context, IDialogService dialogService, INavigationProvider navigationProvider, 
            IPilotStorage pilotStorage, IConnectionListener connectionListener, ITrayController trayController)
            : base(events, context, dialogService, navigationProvider, pilotStorage, connectionListener, trayController)
        {
        }

        public override string Name => Resources.ModifiedFilesTabName;
        
        public override Brush Brush => Icons.Instance.ModifiedFileBrush;
        /// <summary>
        /// Empty body: any id passed in is ignored and no change notification is raised.
        /// </summary>
        public override void HideNotification(Guid id) { }
    }
}
