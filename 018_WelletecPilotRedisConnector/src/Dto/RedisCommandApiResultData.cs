/*
 * Internal protobuf-net message carrying a server command's outcome: the request Guid it answers,
 * an opaque byte payload and a ServerCommandResult, under tags 1–3.
 */
using System;
using Welletec.Pilot.Server.Api.Contracts;
using ProtoBuf;

namespace Welletec.Pilot.RedisConnector.Dto
{
    [ProtoContract]
    class RedisCommandApiResultData
    {
        [ProtoMember(1)]
        public Guid RequestId { get; set; }

        [ProtoMember(2)]
        public byte[] Data { get; set; }

        [ProtoMember(3)]
        public ServerCommandResult Result { get; set; }

        /// <summary>
        /// Needed by protobuf-net to build the object on deserialization.
        /// </summary>
        public RedisCommandApiResultData() { }

        public RedisCommandApiResultData(Guid requestId, byte[] data, ServerCommandResult result)
        {
            RequestId = requestId;
            Data = data;
            Result = result;
        }
    }
}
