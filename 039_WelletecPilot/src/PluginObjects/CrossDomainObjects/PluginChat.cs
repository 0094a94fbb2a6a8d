/*
 * Describes a chat as a property bag that is reached by reference across application domains and
 * serialized with protobuf-net.
 */
using System;
using Welletec.Pilot.SDK.Data;
using ProtoBuf;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    [ProtoContract]
    public class PluginChat : MarshalByRefObject, IChat
    {
        /// <summary>
        /// Tags 1 to 7 identify the fields in serialized data, so renumbering or reusing them
        /// breaks reading data written earlier.
        /// </summary>
        [ProtoMember(1)]
        public Guid Id { get; set; }
        [ProtoMember(2)]
        public string Name { get; set; }
        [ProtoMember(3)]
        public int CreatorId { get; set; }
        [ProtoMember(4)]
        public ChatKind Type { get; set; }
        [ProtoMember(5)]
        public Guid? LastMessageId { get; set; }
        [ProtoMember(6)]
        public DateTime CreationDateUtc { get; set; }
        [ProtoMember(7)]
        public string Description { get; set; }
    }
}
