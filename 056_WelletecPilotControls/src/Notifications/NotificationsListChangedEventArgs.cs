/*
 * Event arguments carrying one CollectionChangeAction value, fixed at construction and read-only
 * to handlers.
 */
using System;
using System.ComponentModel;

namespace Welletec.Pilot.Controls.Notifications
{
    public class NotificationsListChangedEventArgs : EventArgs
    {
        public NotificationsListChangedEventArgs(CollectionChangeAction action)
        {
            Action = action;
        }
        /// <summary>
        /// The private setter means only the constructor assigns this; the value is Add, Remove or
        /// Refresh.
        /// </summary>
        public CollectionChangeAction Action { get; private set; }
    }
}
