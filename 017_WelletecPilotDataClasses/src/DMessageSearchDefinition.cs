/*
 * Pairs a message search request with an id under protobuf-net; the parameterless constructor
 * leaves Request null.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DMessageSearchDefinition
    {
        public DMessageSearchDefinition()
        {
        }

        [ProtoMember(1)]
        public Guid Id { get; set; }

        [ProtoMember(2)]
        public DMessageSearchRequest Request { get; set; }
    }
}
