/*
 * Pairs an object's Old and New state with the Guid of a history item.
 */
using System;

namespace Welletec.Pilot.SDK.Data
{
    public interface IChange
    {
        IDataObject Old { get; }
        IDataObject New { get; }
        Guid HistoryItemId { get; }
    }
}
