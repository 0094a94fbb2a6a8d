/*
 * Client update messages: an empty info request, a reply with the server version and an
 * availability flag, a package request by tag and platform, and chunks carrying offset, total size
 * and bytes.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DUpdateInfoRequest
    {
    }

    [ProtoContract]
    public sealed class DUpdateInfoResponse
    {
        [ProtoMember(1)]
        public string ServerVersion { get; set; }

        [ProtoMember(2)]
        public bool UpdateAvailable { get; set; }
    }

    [ProtoContract]
    public sealed class DUpdatePackageRequest
    {
        [ProtoMember(1)]
        public string PackageTag { get; set; }

        [ProtoMember(2)]
        public string Platform { get; set; }
    }

    [ProtoContract]
    public sealed class DUpdatePackageChunk
    {
        [ProtoMember(1)]
        public long Position { get; set; }

        /// <summary>
        /// Unlike DServerUpdatePackageChunk, every chunk here repeats TotalSize.
        /// </summary>
        [ProtoMember(2)]
        public long TotalSize { get; set; }

        [ProtoMember(3)]
        public byte[] Buffer { get; set; } = Array.Empty<byte>();
    }
}
