/*
 * Base view model for one entry in the notifications list, exposing its icon, overlay icon and
 * commands to open the source item or dismiss the entry. Subclasses supply the Id, the icons and
 * the navigation step. Dismissing always ends with the notifications tab hiding the entry by Id.
 * When a view supplies a hiding animator, removal waits for its Hidden event so the entry can
 * animate out; without one, the tab hides it at once.
 */
using Welletec.Pilot.Controls.Notifications;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Tools.Behaviors;
using Microsoft.Practices.Prism.Commands;
using System;
using System.Windows.Input;
using System.Windows.Media;

namespace Welletec.Pilot.Client.Dialogs.Notifications
{
    public abstract class NotificationItem : PropertyChangedBase, INotification, ISupportHidingAnimation
    {
        protected readonly INotificationsTab _notificationsTab;
        protected readonly INavigationProvider _navigationProvider;
        protected IHidingAnimator _hidingAnimator;
        private ImageSource _icon;

        public abstract Guid Id { get; }

        protected abstract ImageSource GetIcon();

        protected abstract ImageSource GetOverlayIcon();

        protected abstract void NavigateToItem();

        protected NotificationItem(INotificationsTab notificationsTab, INavigationProvider navigationProvider)
        {
            _notificationsTab = notificationsTab ?? throw new ArgumentNullException("notificationsTab");
            _navigationProvider = navigationProvider ?? throw new ArgumentNullException("navigationProvider");
        }

        public ImageSource Icon
        {
            get
            {
                // The first non-null GetIcon result is cached; a null result is not cached, so
                // GetIcon runs again on the next read.
                return _icon ?? (_icon = GetIcon());
            }
        }

        public ImageSource OverlayIcon
        {
            get
            {
                // Not cached: GetOverlayIcon runs on every read.
                return GetOverlayIcon();
            }
        }

        public ICommand NavigateToItemCommand
        {
            get
            {
                // A new command object is built on each read, as is the one in
                // HideNotificationCommand.
                return new DelegateCommand(NavigateToItem);
            }
        }

        public ICommand HideNotificationCommand
        {
            get
            {
                return new DelegateCommand(Hide);
            }
        }

        public IHidingAnimator HidingAnimator
        {
            get { return _hidingAnimator; }
            set { _hidingAnimator = value; }
        }

        public void Hide()
        {
            if (_hidingAnimator != null)
            {
                // Removing the handler before adding it keeps a single subscription if Hide is
                // called again before the animation ends, so the tab is not asked twice.
                _hidingAnimator.Hidden -= OnHidingAnimatorHidden;
                _hidingAnimator.Hidden += OnHidingAnimatorHidden;
                _hidingAnimator.Hide();
                return;
            }
            OnHidingAnimatorHidden(this, null);
        }

        private void OnHidingAnimatorHidden(object sender, EventArgs e)
        {
            if (_hidingAnimator != null)
            {
                _hidingAnimator.Hidden -= OnHidingAnimatorHidden;
            }
            _notificationsTab.HideNotification(Id);
        }
    }
}
