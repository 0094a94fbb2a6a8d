/*
 * Copies the fields of an INHistoryItem into read-only properties at construction and pairs them
 * with the RObject the item belongs to; both arguments must be non-null.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Pilot.Reports
{
    public class RHistoryItem
    {
        public Guid Id { get; }

        public Guid ObjectId { get; }

        public string Reason { get; }

        public DateTime Created { get; }

        public int CreatorId { get; }

        public RObject Object { get; }

        public RHistoryItem(INHistoryItem historyItem, RObject obj)
        {
            if (historyItem == null)
            {
                throw new ArgumentNullException(nameof(historyItem));
            }

            Id = historyItem.Id;
            ObjectId = historyItem.ObjectId;
            Reason = historyItem.Reason;
            Created = historyItem.Created;
            CreatorId = historyItem.CreatorId;
            // Object comes from the obj argument, not from a lookup by ObjectId, so the caller
            // decides which wrapper is paired.
            Object = obj ?? throw new ArgumentNullException(nameof(obj));

        }
    }
}
