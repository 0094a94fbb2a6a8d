/*
 * Request and response for a file archive check result. The request names a database and a
 * Timestamp, and the response returns the Result as an opaque byte array.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DFileArchiveCheckResultRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }
        
        [ProtoMember(2)]
        public DateTime Timestamp { get; set; }
    }

    [ProtoContract]
    public sealed class DFileArchiveCheckResultResponse
    {
        [ProtoMember(1)]
        public byte[] Result { get; set; }
    }
}
