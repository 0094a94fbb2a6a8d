/*
 * Maps each notification change kind to an item that holds its display text, as read by
 * NotificationActionToStringConverter.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.Dialogs.Notifications
{
    public class ChangeNamesDictionary : Dictionary<NotificationChangeKind, ChangeNameItem>
    {
    }

    public class ChangeNameItem
    {
        public string Value { get; set; }
    }
}
