/*
 * Protobuf record of one user-journal entry: who acted, from which Ip, when, which EventKind, the
 * object and changeset involved, an opaque AdditionalInfo payload, and error and plugin strings.
 */
using System;

namespace Welletec.Pilot.DataClasses
{
    using ProtoBuf;
    
    /// <summary>
    /// Нельзя переименовывать, тк сериализованный объект уже лежит в базе.
    /// </summary>
    [ProtoContract]
    public class DUserAction
    {
        [ProtoMember(1)] public ulong Id { get; set; }

        /// <summary>
        /// A new instance starts with -2 here, not 0.
        /// </summary>
        [ProtoMember(2)] public int PersonId { get; set; } = -2;

        [ProtoMember(3)] public string Ip { get; set; }

        [ProtoMember(4)] public DateTime ServerDateTime { get; set; }

        [ProtoMember(5)] public EventKind EventKind { get; set; }

        [ProtoMember(6)] public Guid ObjectId { get; set; }

        [ProtoMember(7)] public int ObjectTypeId { get; set; }

        [ProtoMember(8)] public string ObjectTitle { get; set; }

        [ProtoMember(9)] public Guid ChangesetId { get; set; }

        /// <summary>
        /// Raw bytes; this class does not say which payload type they hold.
        /// </summary>
        [ProtoMember(10)] public byte[] AdditionalInfo { get; set; }

        [ProtoMember(11)] public string ErrorString { get; set; }

        [ProtoMember(12)] public string PluginAdditional { get; set; }
    }
}
