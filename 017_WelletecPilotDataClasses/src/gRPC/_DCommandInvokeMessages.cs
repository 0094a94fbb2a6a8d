/*
 * Messages for remote command invocation: a subscription by command names, a request with a name,
 * an id and opaque bytes, and a result that echoes the request id with a status and bytes.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DCommandSubscriptionRequest
    {
        [ProtoMember(1)]
        public List<string> CommandNames { get; set; } = new List<string>();
    }

    [ProtoContract]
    public sealed class DCommandRequest
    {
        [ProtoMember(1)]
        public string CommandName { get; set; }

        [ProtoMember(2)]
        public Guid RequestId { get; set; }

        [ProtoMember(3)]
        public byte[] RequestData { get; set; } = Array.Empty<byte>(); 
    }

    [ProtoContract]
    public sealed class DCommandResult
    {
        [ProtoMember(1)]
        public Guid RequestId { get; set; }

        /// <summary>
        /// Result has tag 3 and ResultData tag 2; protobuf-net goes by tags, not declaration order,
        /// so swapping the numbers would change the wire format.
        /// </summary>
        [ProtoMember(3)]
        public DCommandResultStatus Result { get; set; }

        [ProtoMember(2)]
        public byte[] ResultData { get; set; } = Array.Empty<byte>();
    }
}
