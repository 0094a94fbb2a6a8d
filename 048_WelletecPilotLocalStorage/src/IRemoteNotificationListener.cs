/*
 * Receives batches of notifications; IRemoteStorageListener also inherits this contract.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    public interface IRemoteNotificationListener
    {
        void UpdateNotifications(IEnumerable<INNotification> notifications);
    }
}
