/*
 * Pairs the object's state before and after a change. Either side may be null, for example on
 * creation or deletion.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// One object change as read-only old and new states; either side may be null.
    /// </summary>
    public class NChange : INChange
    {
        /// <summary>
        /// DObjects are wrapped only when present, and the history item id is taken from the
        /// source.
        /// </summary>
        public NChange(DChange source)
            : this(source.Old == null ? null : new NObject(source.Old), source.New == null ? null : new NObject(source.New))
        {
            HistoryItemId = source.HistoryItemId;
        }

        /// <summary>
        /// Objects built through this constructor keep the default, empty HistoryItemId.
        /// </summary>
        public NChange(INObject old, INObject @new)
        {
            Old = old;
            New = @new;
        }

        public INObject Old { get; }
        public INObject New { get; }
        public Guid HistoryItemId { get; }

        public DChange Dto => new DChange(Old?.Dto, New?.Dto, HistoryItemId);

        /// <summary>
        /// Both sides are deep copies, unlike Dto, which passes on each side's Dto.
        /// </summary>
        public DChange Clone()
        {
            return new DChange(Old?.Clone(), New?.Clone(), HistoryItemId);
        }
    }
}
