/*
 * Protobuf history item that implements INHistoryItem and acts as its own DTO.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DHistoryItem : INHistoryItem, IProvideDto<DHistoryItem>
    {
        [ProtoMember(1)] public Guid Id { get; set; }

        [ProtoMember(2)] public Guid ObjectId { get; set; }

        [ProtoMember(3)] public string Reason { get; set; }
        
        [ProtoMember(4)] public DateTime Created { get; set; }
        
        [ProtoMember(5)] public int CreatorId { get; set; }

        [ProtoMember(6)] public DObject Object { get; set; }

        [ProtoMember(7)] public int ChangeAvailableDueToPerson { get; set; }

        /// <summary>
        /// Explicit implementation exposes the DObject as INObject, so INHistoryItem callers see
        /// the same instance.
        /// </summary>
        INObject INHistoryItem.Object => Object;

        /// <summary>
        /// Returns this instance, not a copy.
        /// </summary>
        public DHistoryItem Dto => this;
    }
}
