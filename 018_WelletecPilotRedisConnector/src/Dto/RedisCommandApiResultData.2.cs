/*
 * Holds the outcome of a command invocation as a protobuf-net contract. It carries the request id
 * being answered, an opaque result payload and a ServerCommandResult, under wire numbers 1 to 3.
 */
using System;
using ProtoBuf;

using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.RedisConnector.Dto
{
    [ProtoContract]
    internal class RedisCommandApiResultData
    {
        [ProtoMember(1)]
        public Guid RequestId { get; set; }

        [ProtoMember(2)]
        public byte[] Data { get; set; }
    
        [ProtoMember(3)]
        public ServerCommandResult Result { get; set; }

        public RedisCommandApiResultData()
        {
        }

        /// <summary>
        /// Stores the three arguments as given, so a null payload stays null.
        /// </summary>
        public RedisCommandApiResultData(Guid requestId, byte[] data, ServerCommandResult result)
        {
            RequestId = requestId;
            Data = data;
            Result = result;
        }
    }
}
