/*
 * One history record: its own Guid, the object's Guid, a reason, creation time, creator id and the
 * IDataObject state.
 */
using System;

namespace Welletec.Pilot.SDK.Data
{
    public interface IHistoryItem
    {
        Guid Id { get; }
        Guid ObjectId { get; }
        string Reason { get; }
        DateTime Created { get; }
        int CreatorId { get; }
        IDataObject Object { get; }
    }
}
