/*
 * Gives each notification a Guid Id, the key type that HideNotification takes.
 */
using DynamicData;
using System;

namespace Welletec.Pilot.ThreeDStorageLinux.Themes.Controls.Notifications
{
    public interface INotification
    {
        public Guid Id { get; }
    }
}
