/*
 * Messages for uploading a server update package in chunks and then starting the update,
 * serialized with protobuf-net. Each chunk and the upload response carry UpdateVersion, the start
 * request names one, and DServerUpdateStartResponse has no fields.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DServerUpdatePackageChunk
    {
        [ProtoMember(1)]
        public string UpdateVersion { get; set; }

        [ProtoMember(2)]
        public long Position { get; set; }

        [ProtoMember(3)]
        public byte[] Buffer { get; set; } = Array.Empty<byte>();
    }

    [ProtoContract]
    public sealed class DServerUpdatePackageUploadResponse
    {
        [ProtoMember(1)]
        public string UpdateVersion { get; set; }

        [ProtoMember(2)]
        public long Size { get; set; }
    }

    [ProtoContract]
    public sealed class DServerUpdateStartRequest
    {
        [ProtoMember(1)]
        public string UpdateVersion { get; set; }
    }

    [ProtoContract]
    public sealed class DServerUpdateStartResponse
    {

    }
}
