/*
 * Callback contracts for object data. IObjectsListener receives batches of object ids together
 * with what changed. IObjectsLoader loads ids and reports the result through handlers; the failure
 * handler defaults to null, so callers may leave it out.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ClientCore
{
    /// <summary>
    /// This is a Flags enum, so values combine: Object | SyncState is 3, meaning one notification
    /// reports both kinds. Test for a kind with a bit mask or HasFlag.
    /// </summary>
    [Flags]
    public enum NotificationType
    {
        None = 0,
        Object = 1,
        SyncState = 1 << 1
    }

    public interface IObjectsListener
    {
        void Notify(IEnumerable<Guid> ids, NotificationType notificationType);
    }

    public interface IObjectsLoader
    {
        void Load(IEnumerable<Guid> idsToLoad, Action<IEnumerable<IObject>> childrenLoadedHandler, Action childrenLoadFailedHandler = null);
    }
}
