/*
 * Result request and response for file archive migration, shaped like the check result pair: a
 * database and a Timestamp go in, and an opaque Result byte array comes out.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DFileArchiveMigrationResultRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }
        
        [ProtoMember(2)]
        public DateTime Timestamp { get; set; }
    }

    [ProtoContract]
    public sealed class DFileArchiveMigrationResultResponse
    {
        [ProtoMember(1)]
        public byte[] Result { get; set; }
    }
}
