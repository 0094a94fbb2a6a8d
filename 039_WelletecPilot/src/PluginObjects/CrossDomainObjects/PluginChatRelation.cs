/*
 * Links a chat or message to an object by id and relation type. Its protobuf-net tags 1 to 4 fix
 * its serialized form, and it has no MarshalByRefObject base.
 */
using System;
using Welletec.Pilot.SDK.Data;
using ProtoBuf;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    [ProtoContract]
    public class PluginChatRelation : IChatRelation
    {
        [ProtoMember(1)]
        public Guid ObjectId { get; set; }
        [ProtoMember(2)]
        public ChatRelationType Type { get; set; }
        [ProtoMember(3)]
        public Guid? MessageId { get; set; }
        [ProtoMember(4)]
        public bool IsDeleted { get; set; }
    }
}
