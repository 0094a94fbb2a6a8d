/*
 * Pairs a before and after DObject snapshot with a history item id as a protobuf contract, and
 * exposes both sides through INChange. The static NChange factories unwrap INObject arguments into
 * their DTOs, and Clone copies each side with that side's own Clone.
 */
using System;
using System.Diagnostics;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    [DebuggerDisplay("{DebugView}")]
    public class DChange : INChange, IProvideDto<DChange>, IClonableTo<DChange>
    {
        /// <summary>
        /// A null argument yields a null side, because ?.Dto short-circuits. HistoryItemId ends up
        /// as Guid.Empty here, through the two-argument constructor.
        /// </summary>
        public static INChange NChange(INObject old, INObject @new)
            => new DChange(old?.Dto, @new?.Dto);

        public static INChange NChange(INObject old, INObject @new, Guid historyItemId)
            => new DChange(old?.Dto, @new?.Dto, historyItemId);

        public DChange()
        {
        }

        public DChange(DObject old, DObject @new)
            : this(old, @new, Guid.Empty)
        {
        }

        public DChange(DObject old, DObject @new, Guid historyItemId)
        {
            Old = old;
            New = @new;
            HistoryItemId = historyItemId;
        }

        [ProtoMember(1)]
        public DObject Old { get; set; }

        [ProtoMember(2)]
        public DObject New { get; set; }
        
        [ProtoMember(3)]
        public Guid HistoryItemId { get; set; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] 
        INObject INChange.Old => Old;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] 
        INObject INChange.New => New;

        /// <summary>
        /// Excluded from serialization and built anew on every read, so it only feeds the debugger
        /// display.
        /// </summary>
        [ProtoIgnore]
        public ChangeDebug DebugView => new ChangeDebug(this);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DChange IProvideDto<DChange>.Dto => this;

        /// <summary>
        /// A side that is null stays null in the copy.
        /// </summary>
        public DChange Clone()
        {
            return new DChange
            {
                Old = Old?.Clone(),
                New = New?.Clone(),
                HistoryItemId = HistoryItemId
            };
        }
    }
}
