/*
 * Internal protobuf-net message for a server command invocation: command name, request Guid and
 * opaque byte payload, with tags 1–3 fixing the wire layout.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.RedisConnector.Dto
{
    [ProtoContract]
    class RedisCommandApiInvokeData
    {
        [ProtoMember(1)]
        public string CommandName { get; set; }

        [ProtoMember(2)]
        public Guid RequestId { get; set; }

        [ProtoMember(3)]
        public byte[] Data { get; set; }

        /// <summary>
        /// Used by protobuf-net when deserializing.
        /// </summary>
        public RedisCommandApiInvokeData() { }

        public RedisCommandApiInvokeData(string commandName, Guid requestId, byte[] data)
        {
            CommandName = commandName;
            RequestId = requestId;
            Data = data;
        }
    }
}
