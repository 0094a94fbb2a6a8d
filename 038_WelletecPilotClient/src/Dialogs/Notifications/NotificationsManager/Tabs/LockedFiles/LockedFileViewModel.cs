/*
 * View model for one locked project file entry in the notifications list. It stores the object id,
 * title, local lock time and file state. The icon comes from the file type of the title, the
 * overlay from the state, and opening the item navigates to the object by its id.
 */
using Welletec.Pilot.Controls.Notifications;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Tools;
using System;
using System.Windows;
using System.Windows.Media;

namespace Welletec.Pilot.Client.Dialogs.Notifications.NotificationsManager.Tabs.LockedFiles
{
    public class LockedFileViewModel : NotificationItem
    {
        private ProjectFileState _state;


        public LockedFileViewModel(Guid objId, string objTitle, DateTime lockDate, ProjectFileState state, ILockedFilesTab notificationsTab, INavigationProvider navigationProvider) : base(notificationsTab, navigationProvider)
        {
            // Each instance gets a fresh Guid, so two entries for the same object never share an
            // Id; ObjId is what links the entry to the object.
            Id = Guid.NewGuid();
            ObjId = objId;
            ObjTitle = objTitle;
            // Assigned through the setter, so the overlay is raised unless the state equals the
            // field's default.
            State = state;
            // ToLocalTime treats a value of unspecified kind as UTC.
            LockDate = lockDate.ToLocalTime();
            LockedFilesTab = notificationsTab;
        }

        public ILockedFilesTab LockedFilesTab { get; private set; }

        public override Guid Id { get; }

        protected override ImageSource GetIcon()
        {
            return FileTypeDescription.GetFileTypeDescription(ObjTitle).Icon;
        }

        protected override ImageSource GetOverlayIcon()
        {
            // States not listed here get no overlay.
            switch (State)
            {
                case ProjectFileState.Opened:
                    return Icons.Instance.ProjectItemStateEdited;
                case ProjectFileState.ResyncCompleted:
                    return Icons.Instance.ProjectItemStateComplete;                
                case ProjectFileState.Outdated:
                    return Icons.Instance.ProjectItemStateOutdated;
                case ProjectFileState.NotSent:
                    return Icons.Instance.ProjectItemStateNotSent;
                case ProjectFileState.Aborted:
                    return Icons.Instance.ProjectItemStateAborted;
                default:
                    return null;
            }
        }

        public Guid ObjId { get; }

        public ProjectFileState State
        {
            get => _state;
            set
            {
                if (value == _state)
                    return;
                _state = value;
                // OverlayIcon is derived from State, so both changes are raised.
                NotifyOfPropertyChange(() => OverlayIcon);
                NotifyOfPropertyChange(() => State);
            }
        }

        public string ObjTitle { get; }

        public DateTime LockDate { get; private set; }

        protected override void NavigateToItem()
        {
            _navigationProvider.ShowObject(ObjId);
        }
    }
}
