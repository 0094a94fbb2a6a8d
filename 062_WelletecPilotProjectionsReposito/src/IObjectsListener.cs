/*
 * Receives a batch of object ids together with the kind of notification.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ProjectionsRepository
{
    public interface IObjectsListener : IDispatchingListener
    {
        void Notify(IEnumerable<Guid> ids, NotificationType notificationType);
    }
}
