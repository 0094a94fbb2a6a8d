/*
 * Notification view model for project files: an object notification that shows a file-type icon
 * and retrieves the file when opened. The icon is chosen from the notification title, treated as a
 * file name, and both the icon and the file type description are cached after the first lookup.
 * Opening shows the object and, when the file's storage state is flagged Remote, requests its
 * latest version.
 */
using Welletec.Pilot.Controls.Notifications;
using Welletec.Pilot.Core;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.ShellServer;
using Welletec.Pilot.VisualElements.Tools;
using System.Windows.Media;

namespace Welletec.Pilot.Client.Dialogs.Notifications
{
    internal class ProjectItemNotificationViewModel : ObjectNotificationViewModel
    {
        private readonly IPilotStorage _storage;
        private FileTypeDescription _fileTypeDescription;

        public ProjectItemNotificationViewModel(INotificationsTab notificationsTab, INavigationProvider navigationProvider, IProjectionsRepository repository,
            IConnectionListener connectionListener, IContextThreadDispatcher dispatcher, IPilotStorage storage, INNotification notification)
            : base(notificationsTab, navigationProvider, notification, repository, connectionListener, dispatcher)
        {
            _storage = storage;
        }

        protected override ImageSource GetIcon()
        {
            return _icon ?? (_icon = FileTypeDescription.Icon);
        }

        private FileTypeDescription FileTypeDescription
        {
            get
            {
                return _fileTypeDescription ?? (_fileTypeDescription = FileTypeDescription.GetFileTypeDescription(What));
            }
        }

        /// <summary>
        /// Replaces the object navigation entirely, so annotation, favorite and chat targets are
        /// never used for project items.
        /// </summary>
        protected override void NavigateToItem()
        {
            Hide();
            _navigationProvider.ShowObject(SourceId);

            string storagePath = _storage.GetStoragePath(SourceId);
            // A missing storage path or path info ends the method after the object has been shown.
            if (storagePath == null)
            {
                return;
            }

            string virtualPath = ShellClientConstants.GetVirtualPath(storagePath);
            PathInfo pathInfo = _storage.GetPathInfo(virtualPath);
            if (pathInfo == null)
            {
                return;
            }

            if (pathInfo.State.HasFlag(ProjectFileState.Remote))
            {
                _storage.GetLatestVersion(new[] {pathInfo.Path});
            }
        }
    }
}
