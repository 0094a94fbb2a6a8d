/*
 * Protobuf payload holding the id of a file that was read.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DFileReadAdditional
    {
        [ProtoMember(1)] public Guid FileId { get; set; }
    }
}
