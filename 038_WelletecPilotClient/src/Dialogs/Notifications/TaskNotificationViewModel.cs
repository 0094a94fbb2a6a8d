/*
 * Notification view model for task events, whose icon reflects the task state change and which has
 * no overlay icon. Navigation and message text come from NotificationViewModelBase.
 */
using Welletec.Pilot.Controls.Notifications;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Core;
using System.Windows.Media;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.Dialogs.Notifications
{
    internal class TaskNotificationViewModel : NotificationViewModelBase
    {
        public TaskNotificationViewModel(INotificationsTab notificationsTab, INavigationProvider navigationProvider, INNotification notification,
            IProjectionsRepository repository, IContextThreadDispatcher contextThreadDispatcher)
            : base(notificationsTab, navigationProvider, notification, repository, contextThreadDispatcher)
        {
        }

        protected override ImageSource GetIcon()
        {
            // Caches the chosen icon. Kinds with no icon return null, which is not cached, so they
            // are looked up again on the next call.
            return _icon ?? (_icon = GetIconCore());
        }

        protected override ImageSource GetOverlayIcon()
        {
            return null;
        }

        private ImageSource GetIconCore()
        {
            switch (Action)
            {
                case NotificationChangeKind.TaskAdded:
                    return Icons.Instance.MessageIcon;
                case NotificationChangeKind.TaskAssigned:
                    return Icons.Instance.AssignedIcon;
                case NotificationChangeKind.TaskInProgress:
                    return Icons.Instance.InProgressIcon;
                case NotificationChangeKind.TaskOnValidation:
                    return Icons.Instance.OnValidationIcon;
                // Returned-to-work tasks reuse the in-progress icon.
                case NotificationChangeKind.TaskReturnToWork:
                    return Icons.Instance.InProgressIcon;
                case NotificationChangeKind.TaskRevoked:
                    return Icons.Instance.RevokedIcon;
            }
            // Any change kind not listed, including non-task kinds, gets no icon.
            return null;
        }
    }
}
