/*
 * Protobuf message that carries only a journal id, as field 1.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.Server.ExternalTasks.BimPretender
{
    [ProtoContract]
    internal class BimModelCheckExternalTaskData
    {
        [ProtoMember(1)]
        public Guid JournalId { get; set; }
    }
}
